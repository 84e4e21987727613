/*
 * Callback that receives the arguments of a handled building queue request.
 */
namespace ProjectAutomata
{
	public delegate void BuildingQueueRequestHandledDelegate(BuildingQueueRequestHandledDelegateArgs args);
}
