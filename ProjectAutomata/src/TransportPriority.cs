/*
 * Each value orders the same three abbreviations differently, and MAN_LN_AWH, at 0, is marked as
 * the default.
 */
namespace ProjectAutomata
{
	public enum TransportPriority
	{
		MAN_LN_AWH, // Default
		MAN_AWH_LN,
		
		LN_MAN_AWH,
		LN_AWH_MAN,
		
		AWH_MAN_LN,
		AWH_LN_MAN,
	}
}
