/*
 * Highlight hooks for a demolishable: enable, disable and refresh the renderer.
 */
namespace ProjectAutomata
{
	public interface IDemolishableRenderer
	{
		void OnEnableHighlight();

		void OnDisableHighlight();

		void UpdateHighlightRenderer();
	}
}
