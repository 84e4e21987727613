// Stand-in for the engine's UI controls (UnityEngine.UI Selectable, Button, Toggle, ToggleGroup,
// Dropdown, InputField, ScrollRect and the canvas helpers): they hold their state and raise their
// events as the game sets them; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI {
  public class Selectable : UIBehaviour {
    [SerializeField]
    private bool m_Interactable = true;

    public bool interactable {
      get => m_Interactable;
      set => m_Interactable = value;
    }

  }

  public class Button : Selectable, IPointerClickHandler {
    [Serializable]
    public class ButtonClickedEvent : UnityEvent { }

    [SerializeField]
    private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    public ButtonClickedEvent onClick {
      get => m_OnClick;
      set => m_OnClick = value;
    }

    /// <summary>A left click on an active, interactable button invokes onClick.</summary>
    public virtual void OnPointerClick(PointerEventData eventData) {
      // Only the button's own interactable flag is checked; the engine also treats a button as not
      // interactable when a parent CanvasGroup has interactable off.
      if (eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable) {
        onClick.Invoke();
      }
    }
  }

  public class Toggle : Selectable {
    [Serializable]
    public class ToggleEvent : UnityEvent<bool> { }

    [SerializeField]
    private bool m_IsOn;

    [SerializeField]
    private ToggleGroup m_Group;

    [SerializeField]
    private ToggleEvent m_OnValueChanged = new ToggleEvent();

    public ToggleEvent onValueChanged {
      get => m_OnValueChanged;
      set => m_OnValueChanged = value;
    }

    /// <summary>A change raises onValueChanged; turning on switches the group's other toggles off.</summary>
    public bool isOn {
      get => m_IsOn;
      set {
        if (m_IsOn == value) {
          return;
        }
        m_IsOn = value;
        // Turning a grouped toggle off always succeeds here, even without active toggle or group;
        // the engine's Toggle keeps the last toggle on when its group allows no switch-off.
        if (value && m_Group != null) {
          m_Group.NotifyToggleOn(this);
        }
        onValueChanged.Invoke(value);
      }
    }

    public ToggleGroup group {
      get => m_Group;
      set {
        m_Group?.UnregisterToggle(this);
        m_Group = value;
        m_Group?.RegisterToggle(this);
        if (m_IsOn && m_Group != null) {
          m_Group.NotifyToggleOn(this);
        }
      }
    }

    protected override void OnEnable() {
      m_Group?.RegisterToggle(this);
    }
  }

  public class ToggleGroup : UIBehaviour {
    private readonly List<Toggle> _toggles = new List<Toggle>();

    internal void RegisterToggle(Toggle toggle) {
      if (!_toggles.Contains(toggle)) {
        _toggles.Add(toggle);
      }
    }

    internal void UnregisterToggle(Toggle toggle) {
      _toggles.Remove(toggle);
    }

    internal void NotifyToggleOn(Toggle toggle) {
      foreach (Toggle other in _toggles.ToArray()) {
        if (other != toggle) {
          other.isOn = false;
        }
      }
    }
  }

  public class Dropdown : Selectable {
    [Serializable]
    public class OptionData {
      public OptionData(string text) {
        this.text = text;
      }

      [SerializeField]
      private string m_Text;

      public string text {
        get => m_Text;
        set => m_Text = value;
      }
    }

    [Serializable]
    public class DropdownEvent : UnityEvent<int> { }

    [SerializeField]
    private int m_Value;

    [SerializeField]
    private List<OptionData> m_Options = new List<OptionData>();

    public List<OptionData> options {
      get => m_Options;
      set => m_Options = value;
    }

    [SerializeField]
    private DropdownEvent m_OnValueChanged = new DropdownEvent();

    public DropdownEvent onValueChanged {
      get => m_OnValueChanged;
      set => m_OnValueChanged = value;
    }

    /// <summary>Kept within the options; a change raises onValueChanged.</summary>
    public int value {
      get => m_Value;
      set {
        int clamped = Mathf.Clamp(value, 0, Math.Max(options.Count - 1, 0));
        if (clamped != m_Value) {
          m_Value = clamped;
          onValueChanged.Invoke(m_Value);
        }
      }
    }

    public void ClearOptions() {
      options.Clear();
      m_Value = 0;
    }

    public void AddOptions(List<string> options) {
      foreach (string option in options) {
        this.options.Add(new OptionData(option));
      }
    }
  }

  public class InputField : Selectable {
    [SerializeField]
    private string m_Text = "";

    public string text {
      get => m_Text;
      set => m_Text = value;
    }

    /// <summary>No keyboard focus exists here.</summary>
    public bool isFocused => false;
  }

  public class ScrollRect : UIBehaviour {
    public enum MovementType {
      Unrestricted,
      Elastic,
      Clamped
    }

    [SerializeField]
    private bool m_Horizontal = true;

    public bool horizontal {
      get => m_Horizontal;
      set => m_Horizontal = value;
    }

    [SerializeField]
    private bool m_Vertical = true;

    public bool vertical {
      get => m_Vertical;
      set => m_Vertical = value;
    }

    [SerializeField]
    private MovementType m_MovementType = MovementType.Elastic;

    public MovementType movementType {
      get => m_MovementType;
      set => m_MovementType = value;
    }

    [SerializeField]
    private float m_VerticalNormalizedPosition;

    public float verticalNormalizedPosition {
      // Stored and read back unchanged, unlike the engine's ScrollRect, which derives it from the
      // content's position and moves the content when set.
      get => m_VerticalNormalizedPosition;
      set => m_VerticalNormalizedPosition = value;
    }
  }

  public class CanvasScaler : UIBehaviour {
    [SerializeField]
    private float m_ScaleFactor = 1;

    public float scaleFactor {
      get => m_ScaleFactor;
      set => m_ScaleFactor = value;
    }

  }

  public class GraphicRaycaster : BaseRaycaster { }

  public class AspectRatioFitter : UIBehaviour {
    [SerializeField]
    private float m_AspectRatio = 1;

    public float aspectRatio {
      get => m_AspectRatio;
      set => m_AspectRatio = value;
    }

  }
}
