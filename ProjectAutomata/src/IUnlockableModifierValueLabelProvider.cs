/*
 * Maps an index to a label string for unlockable modifier values.
 */
namespace ProjectAutomata
{
    public interface IUnlockableModifierValueLabelProvider
    {
        string GetLabel(int index);
    }
}
