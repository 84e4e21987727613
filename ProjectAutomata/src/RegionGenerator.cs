/*
 * Chooses region centers inside connected land groups. Candidate centers are scored in batches by
 * how much buildable ground surrounds them. Centers are then picked greedily, best first, one per
 * pass. Each pass re-sorts the remaining candidates with a bonus for lying about half the world
 * size from the nearest center chosen so far. Each pick is added as a WGRegionData to its
 * candidate's RegionGroup, so the groups passed in are changed in place. Picking stops at
 * preferredRegionCount or when the candidates run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class RegionGenerator
    {
        public int minRegionCount { get; }
        /// <summary>
        /// Upper bound on how many centers one GenerateRegions call places; minRegionCount only
        /// decides whether an error is logged afterwards.
        /// </summary>
        public int preferredRegionCount { get; }
        public RegionGeneratorTileEvaluationParameters tileEvaluationParameters { get; }
        private GeneralLocalizations generalLocalizations { get; }

        public RegionGenerator(int minRegionCount, int preferredRegionCount,
            RegionGeneratorTileEvaluationParameters tileEvaluationParameters, GeneralLocalizations generalLocalizations)
        {
            this.minRegionCount = minRegionCount;
            this.preferredRegionCount = preferredRegionCount;
            this.tileEvaluationParameters = tileEvaluationParameters;
            this.generalLocalizations = generalLocalizations;
        }

        /// <summary>
        /// One candidate center with the group it lies in; score starts at the constructor value
        /// and is overwritten by DoEvaluate.
        /// </summary>
        public class RegionEvaluation
        {
            public Int2 center;
            public RegionGroup regionGroup;
            public float score;

            public RegionEvaluation(Int2 center, RegionGroup regionGroup, float score = 0)
            {
                this.center = center;
                this.regionGroup = regionGroup;
                this.score = score;
            }
        }

        public WGResult GenerateRegions(IReadOnlyCollection<RegionGroup> regionGroups,
            List<RegionEvaluation> evaluations)
        {
            // Evaluations go to Parallel.For in batches of at most eight, offset by i0; for
            // example 20 candidates run as batches of 8, 8 and 4.
            for (int i0 = 0; i0 < evaluations.Count;)
            {
                int groupSize = Mathf.Min(evaluations.Count - i0, 8);
                Parallel.For(groupSize, i =>
                {
                    RegionEvaluation evaluation = evaluations[i0 + i];
                    DoEvaluate(evaluation);
                });
                i0 += groupSize;
            }

            // Candidates whose clear core was blocked score negative infinity and are dropped, but
            // only if some candidate scored zero or more, so a map with no good spot still yields
            // a center.
            if (evaluations.Any(e => e.score >= 0))
                for (int e = evaluations.Count - 1; e >= 0; --e)
                    if (evaluations[e].score < 0)
                        evaluations.RemoveAt(e);

            int generatedRegionCount = 0;
            // Re-sorted every pass because the distance bonus depends on the centers placed so
            // far.
            while (evaluations.Count > 0)
            {
                float preferredDistance = ManagerBehaviour<World>.instance.size * 0.5f;
                float distanceMaxScore = tileEvaluationParameters.distanceBetweenRegionCentersMaxScore;
                evaluations.Sort((x, y) =>
                {
                    float score1 = x.score, score2 = y.score;
                    // Until the first center exists, ordering uses the clearance score alone.
                    if (generatedRegionCount > 0)
                    {
                        float distanceToClosestRegion1 = GetDistanceToClosestRegion(x.center, regionGroups);
                        float distanceToClosestRegion2 = GetDistanceToClosestRegion(y.center, regionGroups);
                        // The factor peaks at 1 when the nearest center is exactly
                        // preferredDistance away and falls linearly to 0 at distance 0 or twice
                        // that; with size 512, preferredDistance is 256 and a candidate 128 away
                        // gets 0.5 * distanceMaxScore.
                        float distanceFactor1 = Mathf.Max(0, preferredDistance -
                                            Mathf.Abs(distanceToClosestRegion1 - preferredDistance)) /
                                               preferredDistance;
                        float distanceFactor2 = Mathf.Max(0, preferredDistance -
                                            Mathf.Abs(distanceToClosestRegion2 - preferredDistance)) /
                                               preferredDistance;
                        distanceFactor1 *= distanceMaxScore;
                        distanceFactor2 *= distanceMaxScore;
                        score1 += distanceFactor1;
                        score2 += distanceFactor2;
                    }

                    return score1.CompareTo(score2);
                });
                // The sort is ascending, so the last entry has the highest combined score;
                // removing it keeps it from being picked twice.
                int lastIndex = evaluations.Count - 1;
                RegionEvaluation last = evaluations[lastIndex];
                evaluations.RemoveAt(lastIndex);

                last.regionGroup.regions.Add(new WGRegionData(last.center));
                // The count is checked only after adding, so one center is placed even when
                // preferredRegionCount is zero or less.
                if (++generatedRegionCount >= preferredRegionCount) break;
            }

            // Zero here means the candidate list was empty from the start.
            if (generatedRegionCount == 0)
                return WGResult.Fail(generalLocalizations.worldGen.noRegionsFound);

            // Falling short of the minimum is logged, but the result is still a success.
            if (generatedRegionCount < minRegionCount)
                Debug.LogError($"Could not generated enough regions! Generated region count: {generatedRegionCount}.");

            return WGResult.Success();
        }

        /// <summary>
        /// Samples candidates on a grid every samplingStep tiles, skipping row and column 0; step
        /// 16 on a 512 world gives 31 × 31 samples. Only samples inside some group's tiles are
        /// kept, tied to the first group that contains them.
        /// </summary>
        public WGResult GenerateRegions(IReadOnlyCollection<RegionGroup> regionGroups)
        {
            List<RegionEvaluation> evaluations = new List<RegionEvaluation>();
            Int2 v = Int2.zero;
            int i = tileEvaluationParameters.samplingStep;
            for (v.y = i; v.y < World.Size; v.y += i)
            {
                for (v.x = i; v.x < World.Size; v.x += i)
                {
                    int tile = Tile.GetIndex(v);
                    RegionGroup currGroup = null;
                    foreach (RegionGroup group in regionGroups)
                    {
                        if (!group.tiles.Contains(tile)) continue;
                        currGroup = group;
                        break;
                    }

                    if (currGroup != null) evaluations.Add(new RegionEvaluation(v, currGroup));
                }
            }

            return GenerateRegions(regionGroups, evaluations);
        }

        /// <summary>
        /// A center tile that is itself blocked keeps score 0 rather than negative infinity.
        /// Otherwise every buildable tile in the (2r+1) square adds (radius − Chebyshev distance) ×
        /// weight. Any blocked tile with both offsets below clearAreaAroundCenterMinRadius rejects
        /// the candidate outright. With radius 16 and weight 0.01, a fully clear square scores
        /// 54.56.
        /// </summary>
        private void DoEvaluate(RegionEvaluation evaluation)
        {
            evaluation.score = 0;
            WorldBlock blockEnforcement = World.instance.block;
            int startTile = Tile.GetIndex(evaluation.center);
            if (blockEnforcement.IsBlocked(startTile, BlockReason.CantBuild)) return;
            int radius = tileEvaluationParameters.evaluationRadius;
            for (int y = radius * -1; y <= radius; ++y)
            {
                for (int x = radius * -1; x <= radius; ++x)
                {
                    int tileX = evaluation.center.x + x;
                    int tileY = evaluation.center.y + y;
                    // Tiles outside the world neither add score nor reject the candidate.
                    if (!Tile.IsValid(tileX, tileY)) continue;
                    int distanceX = Mathf.Abs(x);
                    int distanceY = Mathf.Abs(y);

                    if (!blockEnforcement.IsBlocked(Tile.GetIndex(tileX, tileY), BlockReason.CantBuild))
                    {
                        int distance = Mathf.Max(distanceX, distanceY);
                        evaluation.score += (radius - distance) *
                                            tileEvaluationParameters.clearAreaAroundCenterTileWeight;
                    }
                    else
                    {
                        if (distanceX < tileEvaluationParameters.clearAreaAroundCenterMinRadius &&
                            distanceY < tileEvaluationParameters.clearAreaAroundCenterMinRadius)
                        {
                            evaluation.score = float.NegativeInfinity;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares squared distances over every region of every group and takes one square root at
        /// the end; it returns positive infinity when no region exists yet.
        /// </summary>
        private float GetDistanceToClosestRegion(Int2 tile, IEnumerable<RegionGroup> regionGroups)
        {
            float minDistance = float.PositiveInfinity;
            foreach (RegionGroup group in regionGroups)
            {
                foreach (WGRegionData region in group.regions)
                {
                    float distance = DistanceMetrics.EuclideanSquared(tile, region.center);
                    if (distance < minDistance) minDistance = distance;
                }
            }

            return Mathf.Sqrt(minDistance);
        }
    }
}
