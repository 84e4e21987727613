/*
 * Turns pointer presses into onClick calls with auto-repeat. A short press fires once on release,
 * and fires onModifiedClick instead while Shift is held. Holding past initialTimeout makes Update
 * repeat onClick, with each repeat shortening the wait by timeoutDecreaseSteps down to minTimeout;
 * after that, no call is made on release. While a tutorial is active and
 * forceNormalButtonBevahiourInTutorial is set, all of this is skipped and only a completed click
 * fires onClick.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
  /// <summary>
  /// This button fires an event on click.
  /// Though if you hold down the button, the event gets fired multiple times with an decreasing timeout.
  /// </summary>
  public class HoldDownButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
  {
    [Header("Configuration")]
    public bool forceNormalButtonBevahiourInTutorial = true;
    public float initialTimeout = 1f;
    public float timeoutDecreaseSteps = 0.05f;
    public float minTimeout = 0.5f;

    public UnityEngine.UI.Button.ButtonClickedEvent onClick;
    public UnityEngine.UI.Button.ButtonClickedEvent onModifiedClick;

    [Header("DEBUG")]
    [SerializeField]
    private int invokes=0;
    
    [SerializeField]
    private float timeout = 0f;

    [SerializeField]
    private float timePassedSinceInvoke = 0f;

    [SerializeField]
    private bool isDown = false;

    private bool isShiftDown => Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);

    /// <summary>
    /// Evaluates to false when no TutorialManager instance exists.
    /// </summary>
    private bool forceNormalButtonBevahiour => forceNormalButtonBevahiourInTutorial && (ManagerBehaviour<TutorialManager>.instance?.isTutorialActive ?? false);

    public void Update()
    {
      if (forceNormalButtonBevahiour)
        return;
      
      if (!isDown) return;

      // Unscaled time keeps repeats going while the game is paused or slowed.
      timePassedSinceInvoke += Time.unscaledDeltaTime;

      if (timePassedSinceInvoke >= timeout)
      {
        // With the defaults of 1, 0.05 and 0.5, the first repeat fires after 1 second and the next
        // after 0.95, then 0.9, reaching the 0.5 floor after the tenth repeat.
        timeout = Mathf.Clamp(timeout - timeoutDecreaseSteps, minTimeout, initialTimeout);
        this.onClick.Invoke();
        timePassedSinceInvoke = 0f;
        invokes++;
      }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      if (forceNormalButtonBevahiour)
        return;
      
      this.isDown = true;
      this.timePassedSinceInvoke = 0f;
      this.timeout = initialTimeout;
      this.invokes = 0;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      if (forceNormalButtonBevahiour)
        return;

      // isDown skips a release with no matching press, such as one that arrives after OnDisable
      // reset the state.
      if (this.isDown && invokes == 0)
      {
        if (isShiftDown)
          this.onModifiedClick.Invoke();
        else
          this.onClick.Invoke();
      }
      
      this.isDown = false;
      this.timePassedSinceInvoke = 0f;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      if (!forceNormalButtonBevahiour)
        return;
      
      this.onClick.Invoke();
    }

    private void OnDisable()
    {
      // Resetting here stops a press that was interrupted by disabling from repeating or clicking
      // after the object is re-enabled.
      this.isDown = false;
      this.timePassedSinceInvoke = 0f;
    }
  }
}
