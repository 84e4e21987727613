/*
 * Fills an Airfield's originPosition by looking for a child whose name is stored in
 * originPosition, starting from the component's own game object.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	/// <summary>
	/// These component fields have no matching field in this model, and validation is told not to
	/// report them.
	/// </summary>
	[CCMValidationSupressMissingFields(new[] { "originPos", "originOrientation" })]
	[ContentCreationComponentModel(componentType = typeof(Airfield))]
	public class CCCAirfieldModel : ContentCreationComponentModel<Airfield>
	{
	    public string originPosition;

	    public float queueBarrierRadius;


	    #region implemented abstract members of ContentCreationComponentModel

	    protected override void _LoadData(Airfield component)
		{
			component.originPosition = Utils.FindChildWithName(component.gameObject, originPosition);
	    }
		#endregion
	}
}
