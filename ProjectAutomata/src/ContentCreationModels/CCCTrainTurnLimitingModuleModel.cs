using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	/// <summary>
	/// Model for the turn-limiting module; its loader sets nothing, so the component keeps its own
	/// defaults.
	/// </summary>
	[ContentCreationComponentModel(componentType = typeof(TrainTurnLimitingModule))]
	public class CCCTrainTurnLimitingModuleModel : ContentCreationComponentModel<TrainTurnLimitingModule>
	{
	    #region implemented abstract members of ContentCreationComponentModel
	    protected override void _LoadData(TrainTurnLimitingModule component)
	    {
	    }
	    #endregion
	}
}
