/*
 * Tells UI bindings whether the camera manager's active mode is the flyby mode.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraModeViewModel : MonoBehaviour
    {
        public bool isFlybyModeActive => ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.FLYBY;
    }
}
