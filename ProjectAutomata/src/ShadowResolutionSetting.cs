/*
 * Shadow resolution quality levels, from LOW at 0 to VERY_HIGH at 3.
 */
namespace ProjectAutomata
{
    public enum ShadowResolutionSetting
    {
        LOW, MEDIUM, HIGH, VERY_HIGH
    }
}
