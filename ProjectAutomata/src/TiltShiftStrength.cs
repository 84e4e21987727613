/*
 * Tilt-shift strength presets, from None at 0 to High at 3.
 */
namespace ProjectAutomata
{
    public enum TiltShiftStrength
    {
        None, Low, Medium, High
    }
}
