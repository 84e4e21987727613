// Stand-in for TextMesh Pro's input field: holds the text and raises its events when the text is
// set; there is no keyboard, so it is never focused and activating or selecting it does nothing.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
  public class TMP_InputField : Selectable
  {
    public enum CharacterValidation
    {
      None,
      Integer
    }

    public delegate char OnValidateInput(string text, int charIndex, char addedChar);

    [Serializable] public class SubmitEvent : UnityEvent<string> { }
    [Serializable] public class OnChangeEvent : UnityEvent<string> { }
    [Serializable] public class SelectionEvent : UnityEvent<string> { }

    [SerializeField]
    string m_Text = "";

    public TMP_Text textComponent;
    public int characterLimit;
    public CharacterValidation characterValidation;
    public OnValidateInput onValidateInput;
    public SubmitEvent onEndEdit = new SubmitEvent();
    public SubmitEvent onSubmit = new SubmitEvent();
    public OnChangeEvent onValueChanged = new OnChangeEvent();
    public SelectionEvent onDeselect = new SelectionEvent();

    public bool isFocused => false;

    /// <summary>Setting a different text raises onValueChanged.</summary>
    public string text
    {
      get => m_Text;
      set
      {
        if (m_Text == (value ?? "")) return;
        SetTextWithoutNotify(value);
        onValueChanged.Invoke(m_Text);
      }
    }

    public void SetTextWithoutNotify(string value)
    {
      m_Text = value ?? "";
      if (textComponent != null) textComponent.text = m_Text;
    }

    public void ActivateInputField()
    {
    }

    public void Select()
    {
    }
  }
}
