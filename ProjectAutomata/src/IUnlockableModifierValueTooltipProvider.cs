/*
 * Maps an index to a tooltip string for unlockable modifier values.
 */
namespace ProjectAutomata
{
    public interface IUnlockableModifierValueTooltipProvider
    {
        string GetTooltip(int index);
    }
}
