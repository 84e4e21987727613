using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
    /// <summary>
    /// Just small trigger placed in collider that will make camera follow vehicled when clicked
    /// </summary>
    public class VehicleCameraFollow : MonoBehaviour, IPointerClickHandler {
        public void OnPointerClick(PointerEventData eventData) {
            if (InputManager.IsInputLocked) {
                return;
            }

            // The left click also needs the follow button held.
            if (eventData.button == PointerEventData.InputButton.Left && InputManager.GetButton("TruckCameraFollowOnClick")) {
                ManagerBehaviour<CameraManager>.instance.Follow(gameObject);
            }
        }
    }
}
