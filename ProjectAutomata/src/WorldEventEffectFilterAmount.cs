/*
 * Whether an effect applies to all elements or to one random element.
 */
namespace ProjectAutomata
{
    public enum WorldEventEffectFilterAmount
    {
        All,
        OneRandomElement
    }
}
