/*
 * Info view model for state actors, which can never be deleted.
 */
namespace ProjectAutomata
{
	public class StateInfoViewModel : ActorInfoViewModel
	{
		public override bool canBeDeleted
		{
			get
			{
				return false;
			}
		}
	}
}
