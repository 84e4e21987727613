// Stand-in for the engine's UI event system (UnityEngine.EventSystems): the event data, handler
// interfaces and components that the game uses. No pointer exists here, so no pointer events are sent
// by the engine and nothing is under the pointer; the game's own calls to the handlers work as written.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
  /// <summary>Base of the UI components: the message methods the game overrides.</summary>
  public abstract class UIBehaviour : MonoBehaviour {
    protected virtual void Awake() { }
    protected virtual void OnEnable() { }
    protected virtual void Start() { }
    protected virtual void OnDisable() { }
    protected virtual void OnDestroy() { }

    public virtual bool IsActive() => isActiveAndEnabled;
  }

  public class BaseEventData {
    private readonly EventSystem _eventSystem;

    public BaseEventData(EventSystem eventSystem) {
      _eventSystem = eventSystem;
    }

    /// <summary>Nothing marks an event used here, so there is nothing to clear.</summary>
    public void Reset() { }
  }

  public class PointerEventData : BaseEventData {
    public enum InputButton {
      Left = 0,
      Right = 1,
      Middle = 2
    }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

    public InputButton button { get; set; }
    public Vector2 position { get; set; }
    public Vector2 delta { get; set; }
  }

  public struct RaycastResult {
    public GameObject gameObject { get; set; }
  }

  public interface IEventSystemHandler { }

  public interface IPointerEnterHandler : IEventSystemHandler {
    void OnPointerEnter(PointerEventData eventData);
  }

  public interface IPointerExitHandler : IEventSystemHandler {
    void OnPointerExit(PointerEventData eventData);
  }

  public interface IPointerDownHandler : IEventSystemHandler {
    void OnPointerDown(PointerEventData eventData);
  }

  public interface IPointerUpHandler : IEventSystemHandler {
    void OnPointerUp(PointerEventData eventData);
  }

  public interface IPointerClickHandler : IEventSystemHandler {
    void OnPointerClick(PointerEventData eventData);
  }

  public interface IBeginDragHandler : IEventSystemHandler {
    void OnBeginDrag(PointerEventData eventData);
  }

  public interface IDragHandler : IEventSystemHandler {
    void OnDrag(PointerEventData eventData);
  }

  public interface IEndDragHandler : IEventSystemHandler {
    void OnEndDrag(PointerEventData eventData);
  }

  public interface IDropHandler : IEventSystemHandler {
    void OnDrop(PointerEventData eventData);
  }

  public enum EventTriggerType {
    BeginDrag,
    Drop,
    EndDrag
  }

  /// <summary>
  /// Calls the events a scene or prefab wires to the drag handlers, each in the trigger of its type: a host (a scene
  /// built in code) wires the drags of a list's rows with it.
  /// </summary>
  public class EventTrigger : MonoBehaviour, IBeginDragHandler, IDropHandler, IEndDragHandler {
    [System.Serializable]
    public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

    [System.Serializable]
    public class Entry {
      public EventTriggerType eventID;
      public TriggerEvent callback = new TriggerEvent();
    }

    public List<Entry> triggers = new List<Entry>();

    private void Execute(EventTriggerType id, BaseEventData eventData) {
      foreach (Entry entry in triggers) {
        if (entry.eventID == id) entry.callback.Invoke(eventData);
      }
    }

    public void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);

    public void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);

    public void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
  }

  public class EventSystem : UIBehaviour {
    /// <summary>The last enabled event system.</summary>
    public static EventSystem current { get; set; }

    public GameObject currentSelectedGameObject { get; private set; }

    protected override void OnEnable() {
      current = this;
    }

    protected override void OnDisable() {
      if (current == this) {
        current = null;
      }
    }

    /// <summary>No pointer exists here.</summary>
    public bool IsPointerOverGameObject() => false;

    /// <summary>No pointer exists here, so nothing is hit.</summary>
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
      raycastResults.Clear();
    }

    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
      currentSelectedGameObject = selected;
    }
  }

  /// <summary>Reads the input that the UI module uses; a subclass may feed it from elsewhere.</summary>
  public class BaseInput : UIBehaviour {
    public virtual Vector2 mousePosition => Input.mousePosition;
    public virtual bool mousePresent => Input.mousePresent;
    public virtual bool GetButtonDown(string buttonName) => Input.GetButtonDown(buttonName);
    public virtual float GetAxisRaw(string axisName) => Input.GetAxisRaw(axisName);
  }

  public abstract class BaseInputModule : UIBehaviour {
    public BaseInput inputOverride { get; set; }
  }

  public abstract class BaseRaycaster : UIBehaviour { }

  public class PhysicsRaycaster : BaseRaycaster { }
}
