/*
 * Target a placement connects to, where DEFAULT is an alias of TILE and both equal 0.
 */
namespace ProjectAutomata
{
    public enum PlacementConnectionTargetType
    {
        TILE,
        STATE_ROAD,
        DEFAULT = TILE,
    }
}
