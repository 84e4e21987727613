/*
 * Copies three movement settings from authored data onto an AircraftMover when the content loader
 * calls _LoadData.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(AircraftMover))]
	public class CCCAircraftMoverModel : ContentCreationComponentModel<AircraftMover>
	{
	    /// <summary>
	    /// Both constructor arguments are 5, so an unset value gives a single fixed height and no
	    /// spread.
	    /// </summary>
	    public RangedFloat flightHeight = new RangedFloat(5f, 5f);
	    public float takeoffTurnHeight = 1.5f;
	    public float takeoffTime;

	    #region implemented abstract members of ContentCreationComponentModel

	    protected override void _LoadData(AircraftMover component)
		{
	        component.flightHeight = flightHeight;
	        component.takeoffTurnHeight = takeoffTurnHeight;
	        component.takeoffTime = takeoffTime;
	    }
		#endregion
	}
}
