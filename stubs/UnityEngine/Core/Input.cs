// Stand-in for the engine's UnityEngine.Input: no device is attached, so nothing is ever pressed,
// axes read 0 and the mouse sits at the origin.
namespace UnityEngine {
  public static class Input {
    public static bool GetKey(KeyCode key) => false;
    public static bool GetKey(string name) => false;
    public static bool GetKeyDown(KeyCode key) => false;
    public static bool GetKeyDown(string name) => false;
    public static bool GetKeyUp(KeyCode key) => false;
    public static bool GetKeyUp(string name) => false;
    public static bool GetMouseButton(int button) => false;
    public static bool GetMouseButtonDown(int button) => false;
    public static bool GetMouseButtonUp(int button) => false;
    public static bool GetButton(string buttonName) => false;
    public static bool GetButtonDown(string buttonName) => false;
    public static bool GetButtonUp(string buttonName) => false;
    public static float GetAxis(string axisName) => 0f;
    public static float GetAxisRaw(string axisName) => 0f;
    public static Vector3 mousePosition => Vector3.zero;
    public static bool mousePresent => false;
  }
}
