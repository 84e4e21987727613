/*
 * Event payload that carries the one actor that went bankrupt.
 */
namespace ProjectAutomata
{
	public struct BankruptEvent
	{
		public IActor actor;
	}
}
