/*
 * Currency display styles: long, short, or an automatic choice between them.
 */
namespace ProjectAutomata
{
	public enum CurrencyFormat
	{
		LONG,
		SHORT,
		AUTO
	}
}
