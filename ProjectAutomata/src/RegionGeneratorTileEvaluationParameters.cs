/*
 * Groups serializable integer and float settings that a region generator's tile evaluation reads;
 * it has no logic of its own.
 */
namespace ProjectAutomata {
    [System.Serializable]
    public class RegionGeneratorTileEvaluationParameters {
        public int samplingStep;
        public int evaluationRadius;
        public int clearAreaAroundCenterMinRadius;
        public float clearAreaAroundCenterTileWeight;
        public float distanceBetweenRegionCentersMaxScore;
    }
}
