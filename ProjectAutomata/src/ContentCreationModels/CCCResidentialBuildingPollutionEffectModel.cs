/*
 * Reuses the threshold pollution model for residential buildings, so pollutionThreshold is the
 * only value it loads.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(ResidentialBuildingPollutionEffect))]
	public class CCCResidentialBuildingPollutionEffectModel : CCCThresholdBuildingPollutionEffectModel
	{
	}
}
