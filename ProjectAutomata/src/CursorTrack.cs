/*
 * On enable and every frame, moves this object to the pointer. Under a RectTransform parent, it
 * converts the screen point into the parent's local space with a null camera, as for a screen
 * space overlay canvas. Otherwise it copies the screen point straight into the world position.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class CursorTrack : MonoBehaviour
  {
    private void OnEnable()
    {
      UpdatePosition();
    }

    private void Update()
    {
      UpdatePosition();
    }

    private void UpdatePosition()
    {
      RectTransform parentTransform = transform.parent as RectTransform;
      RectTransform selfTransform = transform as RectTransform;

      if (selfTransform && parentTransform) {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentTransform, InputManager.pointerPosition, null, out localPoint);
        selfTransform.anchoredPosition = localPoint;
        return;
      }

      transform.position = InputManager.pointerPosition;
    }
  }
}
