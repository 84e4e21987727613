/*
 * Keeps a TextMeshPro input field disabled, so it takes no typing, until it is pressed. A pointer
 * down enables, activates and selects the field, and submitting or deselecting disables it again.
 * The listeners added in Awake are removed in OnDestroy if the field still exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
  public class ClickableTextInput : MonoBehaviour , IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
  {
    public TMP_InputField inputField;

    /// <summary>
    /// Reset runs in the editor when the component is added or reset, filling inputField from the
    /// same object.
    /// </summary>
    private void Reset()
    {
      inputField = GetComponent<TMP_InputField>();
    }

    private void Awake()
    {
      inputField.enabled = false;

      inputField.onDeselect.AddListener(OnDeselect);
      inputField.onSubmit.AddListener(OnSubmit);
    }

    private void OnDestroy()
    {
      if (inputField)
      {
        inputField.onDeselect.RemoveListener(OnDeselect);
        inputField.onSubmit.RemoveListener(OnSubmit);
      }
    }

    private void OnSubmit(string arg0)
    {
      inputField.enabled = false;
    }

    private void OnDeselect(string arg0)
    {
      inputField.enabled = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      inputField.enabled = true;
      inputField.ActivateInputField();
      inputField.Select();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }
  }
}
