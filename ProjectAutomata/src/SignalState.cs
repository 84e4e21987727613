/*
 * Signal passage states over uint, from ALL_PASS at 0 to NO_PASS at 3.
 */
namespace ProjectAutomata
{
    public enum SignalState : uint
    {
        NO_PASS = 3, ONE_WAY_REVERSED = 2, ONE_WAY = 1, ALL_PASS = 0
    }
}
