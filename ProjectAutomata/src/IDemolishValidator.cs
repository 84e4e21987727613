/*
 * Check without parameters that tells whether a demolish may go ahead.
 */
namespace ProjectAutomata
{
	public interface IDemolishValidator
	{
		bool Validate();
	}
}
