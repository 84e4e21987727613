/*
 * Scope of a world event effect: the whole world or a region.
 */
namespace ProjectAutomata
{
    public enum WorldEventEffectWhereFilter
    {
        World,
        Region,

    }
}
