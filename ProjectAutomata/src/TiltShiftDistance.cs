/*
 * Tilt-shift distance presets: Close, Medium and High.
 */
namespace ProjectAutomata
{
    public enum TiltShiftDistance
    {
        Close, Medium, High
    }
}
