/*
 * Supplies help info for the implementing object.
 */
namespace ProjectAutomata
{
	public interface IHelpProvider
	{
		HelpInfo GetHelp();
	}
}
