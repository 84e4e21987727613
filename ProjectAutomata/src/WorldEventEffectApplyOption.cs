/*
 * How a world event effect applies: as a long-term modifier, one time or monthly.
 */
namespace ProjectAutomata
{
    public enum WorldEventEffectApplyOption
    {
        LongTermModifier,
        OneTime,
        Monthly
    }
}
