/*
 * Resource holder that is mined by an amount, with a bool result and an event when the amount
 * changes.
 */
namespace ProjectAutomata
{
	public interface IMineable
	{
		int resourceAmount { get; }

		event ResourceAmountChangedEventHandler resourceAmountChanged;

		bool MineResource(int amount);
	}
}
