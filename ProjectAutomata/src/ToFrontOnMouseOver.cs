/*
 * Moves its object to the end of its siblings on pointer enter, so it draws above them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
  public class ToFrontOnMouseOver : MonoBehaviour, IPointerEnterHandler
  {
    public void OnPointerEnter(PointerEventData eventData) {
      gameObject.transform.SetAsLastSibling();
    }
  }
}
