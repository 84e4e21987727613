// Stand-in for the engine's UnityEngine.Input: no device is attached, so nothing is pressed unless a test, acting as
// the player, holds a mouse button (PressMouseButton) or a key (PressKey); axes read 0; the pointer's screen position is
// where a test last moved it (MovePointer), the origin at first.
using System.Collections.Generic;

namespace UnityEngine {
  public static class Input {
    private static readonly bool[] s_MouseHeld = new bool[3];
    private static readonly int[] s_MouseChangedFrame = { -1, -1, -1 };
    // The keys held, and the frame each key last went down or up.
    private static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
    private static readonly Dictionary<KeyCode, int> s_KeyChangedFrame = new Dictionary<KeyCode, int>();
    private static Vector3 s_PointerPosition;

    /// <summary>A test acting as the player moves the pointer to a screen position (pixels from the bottom left).</summary>
    public static void MovePointer(Vector3 screenPosition) {
      s_PointerPosition = screenPosition;
    }

    /// <summary>A test acting as the player holds (true) or releases a mouse button; the game sees it from the next frame.</summary>
    public static void PressMouseButton(int button, bool held) {
      if (s_MouseHeld[button] == held) return;
      s_MouseHeld[button] = held;
      s_MouseChangedFrame[button] = Time.frameCount + 1;
    }

    /// <summary>A test acting as the player holds (true) or releases a key; the game sees it from the next frame.</summary>
    public static void PressKey(KeyCode key, bool held) {
      if (s_KeysHeld.Contains(key) == held) return;
      if (held) s_KeysHeld.Add(key);
      else s_KeysHeld.Remove(key);
      s_KeyChangedFrame[key] = Time.frameCount + 1;
    }

    internal static void Reset() {
      for (int i = 0; i < s_MouseHeld.Length; i++) {
        s_MouseHeld[i] = false;
        s_MouseChangedFrame[i] = -1;
      }
      s_KeysHeld.Clear();
      s_KeyChangedFrame.Clear();
      s_PointerPosition = Vector3.zero;
    }

    // The mouse buttons also answer as keys (Mouse0..Mouse2), as the engine's do.
    private static int MouseButtonOf(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? key - KeyCode.Mouse0 : -1;
    private static bool KeyChangedThisFrame(KeyCode key) => s_KeyChangedFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;

    public static bool GetKey(KeyCode key) => MouseButtonOf(key) >= 0 ? GetMouseButton(MouseButtonOf(key)) : s_KeysHeld.Contains(key);
    public static bool GetKey(string name) => false;
    public static bool GetKeyDown(KeyCode key) => MouseButtonOf(key) >= 0 ? GetMouseButtonDown(MouseButtonOf(key)) : s_KeysHeld.Contains(key) && KeyChangedThisFrame(key);
    public static bool GetKeyDown(string name) => false;
    public static bool GetKeyUp(KeyCode key) => MouseButtonOf(key) >= 0 ? GetMouseButtonUp(MouseButtonOf(key)) : !s_KeysHeld.Contains(key) && KeyChangedThisFrame(key);
    public static bool GetKeyUp(string name) => false;
    public static bool GetMouseButton(int button) => s_MouseHeld[button];
    public static bool GetMouseButtonDown(int button) => s_MouseHeld[button] && s_MouseChangedFrame[button] == Time.frameCount;
    public static bool GetMouseButtonUp(int button) => !s_MouseHeld[button] && s_MouseChangedFrame[button] == Time.frameCount;
    public static bool GetButton(string buttonName) => false;
    public static bool GetButtonDown(string buttonName) => false;
    public static bool GetButtonUp(string buttonName) => false;
    public static float GetAxis(string axisName) => 0f;
    public static float GetAxisRaw(string axisName) => 0f;
    public static Vector3 mousePosition => s_PointerPosition;
    public static bool mousePresent => false;
  }
}
