/*
 * On a portrait screen, swaps width and height and switches to a windowed display.
 */
using UnityEngine;
public class PortraitMonitorResolutionHandler : MonoBehaviour {
    private void Awake() {
        if ((Screen.currentResolution.height > Screen.currentResolution.width)){
            Screen.SetResolution(Screen.currentResolution.height, Screen.currentResolution.width, false);
            Screen.fullScreen = false;
        }
    }
}
