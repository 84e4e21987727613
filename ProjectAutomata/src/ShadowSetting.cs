/*
 * Shadow mode: off, hard or soft.
 */
namespace ProjectAutomata
{
    public enum ShadowSetting
    {
        OFF, HARD, SOFT
    }
}
