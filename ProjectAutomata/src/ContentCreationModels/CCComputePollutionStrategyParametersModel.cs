/*
 * Copies pollution strategy parameters field by field onto the target object. cleanupRate starts
 * at 10 and globalCleanRemovalRate at 0.05; every other value is zero unless the data sets it.
 */
namespace ProjectAutomata.ContentCreationModels
{
	public class CCComputePollutionStrategyParametersModel : CCSingleSOModel<ComputePollutionStrategyParameters>
	{
		public float distanceAttenuation;
		public float cleanupRate = 10f;
		public float groundCleanupAmount;
		public float waterCleanupAmount;
		public float groundPollutionRate;
		public float waterPollutionRate;
		public float groundCleaningSpread;
		public float waterCleaningSpread;
		public float pollutionHeightFactor;
		public float cleaningHeightFactor;
		public float trafficPollutionAmount;
		public float trafficPollutionCutoff;
		public float urbanAreaTrafficPollutionModifier;
		public float startingPollution;
		public float globalPollutionRate;
		public float globalCleanRemovalRate = 0.05f;

		public override void LoadData()
		{
			// Each assignment is independent, so their order carries no meaning, and no value is
			// checked for range or sign.
			obj.distanceAttenuation = distanceAttenuation;
			obj.cleaningHeightFactor = cleaningHeightFactor;
			obj.cleanupRate = cleanupRate;
			obj.globalCleanRemovalRate = globalCleanRemovalRate;
			obj.trafficPollutionAmount = trafficPollutionAmount;
			obj.trafficPollutionCutoff = trafficPollutionCutoff;
			obj.urbanAreaTrafficPollutionModifier = urbanAreaTrafficPollutionModifier;
			obj.startingPollution = startingPollution;
			obj.pollutionHeightFactor = pollutionHeightFactor;
			obj.waterCleaningSpread = waterCleaningSpread;
			obj.groundCleaningSpread = groundCleaningSpread;
			obj.waterPollutionRate = waterPollutionRate;
			obj.groundPollutionRate = groundPollutionRate;
			obj.waterCleanupAmount = waterCleanupAmount;
			obj.groundCleanupAmount = groundCleanupAmount;
		}
	}
}
