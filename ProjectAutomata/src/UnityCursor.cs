/*
 * Wraps Unity's global cursor so a lock mode can be forced, otherwise derived from menu and screen
 * state, and remembers the texture and hotspot last applied.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public static class UnityCursor
    {
        /// <summary>
        /// Null means no override, so GetCursorLockMode falls back to the computed default.
        /// </summary>
        private static CursorLockMode? lockStateOverride = null;

        public static bool visible => Cursor.visible;
        public static Texture2D currentCursor { get; private set;  }
        public static Vector2 currentHotspot { get; private set;  }

        public static void SetCursorLockModeOverride(CursorLockMode mode)
        {
            // Only records the mode and leaves Cursor.lockState unchanged.
            lockStateOverride = mode;
        }

        public static void RemoveCursorModeOverride()
        {
            lockStateOverride = null;
            // The default is applied right away.
            Cursor.lockState = GetDefaultCursorMode();
        }

        private static CursorLockMode GetDefaultCursorMode()
        {
            if (CachedManagerBehaviour<MainMenu>.HasInstance && MainMenu.IsShown)
                return CursorLockMode.None;
            // For example, exclusive fullscreen with the menu hidden gives Confined, and windowed
            // gives None.
            return Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen ? CursorLockMode.Confined : CursorLockMode.None;
        }

        public static CursorLockMode GetCursorLockMode()
        {
            return lockStateOverride ?? GetDefaultCursorMode();
        }

        public static void SetCursor(Texture2D cursor, Vector2 hotspot, CursorMode mode)
        {
            // A null texture is replaced before caching, so currentCursor matches what Unity
            // receives.
            cursor = cursor ?? MouseCursor.Get();
            currentCursor = cursor;
            currentHotspot = hotspot;
            Cursor.SetCursor(cursor, hotspot, mode);
        }
    }

}
