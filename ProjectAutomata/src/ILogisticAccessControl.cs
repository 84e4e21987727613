/*
 * Decides whether a given actor has access.
 */
namespace ProjectAutomata
{
	public interface ILogisticAccessControl
	{
		bool CanAccess(IActor actor);
	}
}
