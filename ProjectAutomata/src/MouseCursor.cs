using UnityEngine;

namespace ProjectAutomata
{
	//. Functions to quickly get custom mouse cursors and set them easily via assets.
	[CreateAssetMenu(menuName = "Rise of Industry/Mouse Cursor")]
	public class MouseCursor : ScriptableObject
	{
		private const string DEFAULT_ASSET_NAME = "Mouse Cursor";

		public Texture2D windowsIcon;
		public Texture2D linuxIcon;
		public Texture2D macOsIcon;

		/// <summary>
		/// Cached after the first load; also holds an empty fallback instance if the asset is
		/// missing.
		/// </summary>
		private static MouseCursor _instance;

		public static Texture2D Get()
		{
			return GetInstance()?.GetCursor();
		}

		/// <summary>
		/// Returns the cursor instance from the scriptable object
		/// </summary>
		private static MouseCursor GetInstance()
		{
			if (!_instance)
			{
				_instance = Resources.Load<MouseCursor>(DEFAULT_ASSET_NAME);

				// The empty fallback has no textures, so Get then returns null.
				if (!_instance)
				{
					Debug.LogWarning("Asset 'Mouse Cursor' not found!");
					_instance = CreateInstance<MouseCursor>();
				}
			}
            
			return _instance;
		}

		//. Get the current cursor, can also implement stuff using the window API in C#
		public Texture2D GetCursor()
		{
			return windowsIcon;
		}
	}
}
