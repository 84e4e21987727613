// Stand-in for the engine's UnityEngine.Input: no device is attached, so nothing is pressed unless a test, acting as
// the player, holds a mouse button (PressMouseButton); axes read 0 and the mouse sits at the origin.
namespace UnityEngine {
  public static class Input {
    public static bool GetKey(KeyCode key) => false;
    public static bool GetKey(string name) => false;
    public static bool GetKeyDown(KeyCode key) => false;
    public static bool GetKeyDown(string name) => false;
    public static bool GetKeyUp(KeyCode key) => false;
    public static bool GetKeyUp(string name) => false;
    private static readonly bool[] s_MouseHeld = new bool[3];
    private static readonly int[] s_MouseChangedFrame = { -1, -1, -1 };

    /// <summary>A test acting as the player holds (true) or releases a mouse button; the game sees it from the next frame.</summary>
    public static void PressMouseButton(int button, bool held) {
      if (s_MouseHeld[button] == held) return;
      s_MouseHeld[button] = held;
      s_MouseChangedFrame[button] = Time.frameCount + 1;
    }

    internal static void Reset() {
      for (int i = 0; i < s_MouseHeld.Length; i++) {
        s_MouseHeld[i] = false;
        s_MouseChangedFrame[i] = -1;
      }
    }

    public static bool GetMouseButton(int button) => s_MouseHeld[button];
    public static bool GetMouseButtonDown(int button) => s_MouseHeld[button] && s_MouseChangedFrame[button] == Time.frameCount;
    public static bool GetMouseButtonUp(int button) => !s_MouseHeld[button] && s_MouseChangedFrame[button] == Time.frameCount;
    public static bool GetButton(string buttonName) => false;
    public static bool GetButtonDown(string buttonName) => false;
    public static bool GetButtonUp(string buttonName) => false;
    public static float GetAxis(string axisName) => 0f;
    public static float GetAxisRaw(string axisName) => 0f;
    public static Vector3 mousePosition => Vector3.zero;
    public static bool mousePresent => false;
  }
}
