/*
 * Copies two path-following values onto a TruckMover; if none are set, corner turn distance is 0.6
 * and smoothness is 0.3.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(TruckMover))]
	public class CCCTruckMoverModel : ContentCreationComponentModel<TruckMover>
	{
	    public float cornerTurnDistance = 0.6f;
	    public float smoothness = 0.3f;

	    #region implemented abstract members of ContentCreationComponentModel

	    protected override void _LoadData(TruckMover component)
		{
	        component.cornerTurnDistance = cornerTurnDistance;
	        component.smoothness = smoothness;
	    }

		#endregion
	}
}
