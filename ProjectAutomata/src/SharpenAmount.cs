/*
 * Sharpening strength levels, from None at 0 to High at 3.
 */
namespace ProjectAutomata
{
    public enum SharpenAmount
    {
        None, Low, Normal, High
    }
}
