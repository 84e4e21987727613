using UnityEngine;

namespace ProjectAutomata
{
	//. Simple behavior that resets the mouse cursor to the default one
	public class MouseCursorInitializer : MonoBehaviour
	{
		private void Awake()
		{
			// A null texture restores the system default cursor.
			UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
	}
}
