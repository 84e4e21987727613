/*
 * Map overlay with an id, a display name, a toggle button and a lock state, which can be
 * initialized, shown and hidden.
 */
namespace ProjectAutomata
{
	public interface IMapOverlay
	{
		string id { get; }

		string displayName { get; }

		InputButton toggleButton { get; }

		bool isLocked { get; }

		void Initialize();

		void Show();

		void Hide();
	}
}
