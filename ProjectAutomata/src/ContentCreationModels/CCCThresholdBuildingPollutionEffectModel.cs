/*
 * Copies pollutionThreshold onto a ThresholdBuildingPollutionEffect. The residential pollution
 * model derives from this class, so it shares this single field.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(ThresholdBuildingPollutionEffect))]
	public class CCCThresholdBuildingPollutionEffectModel : ContentCreationComponentModel<ThresholdBuildingPollutionEffect>
	{
		/* fields */
		public float pollutionThreshold;

		/* load data */
		protected override void _LoadData(ThresholdBuildingPollutionEffect component)
		{
			component.pollutionThreshold = pollutionThreshold;
		}
	}
}
