/*
 * Runs a construction bar command, where fromHotkey tells whether a hotkey triggered it.
 */
namespace ProjectAutomata
{
	public delegate void ExecuteCommandDelegate(ConstructionBarCommand command, bool fromHotkey);
}
