/*
 * Registers a content model for TrafficHeatmapAgent whose loader writes nothing, so loading leaves
 * the component unchanged.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(TrafficHeatmapAgent))]
	public class CCCTrafficHeatmapAgentModel : ContentCreationComponentModel<TrafficHeatmapAgent>
	{
	    /// <summary>
	    /// The loader is empty.
	    /// </summary>
	    protected override void _LoadData(TrafficHeatmapAgent component)
		{
		}
	}
}
