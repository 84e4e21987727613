using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    /// <summary>
    /// Requires the player to click an object that carries a TutorialObjectiveTarget matching this
    /// objective, for example by its guid. Only such targets can be interacted with, and they get
    /// the indicators, while it is active.
    /// </summary>
    [TutorialObjectiveName("Click Game Object")]
    public class ClickGameObjectTutorialObjective : TutorialObjective
    {
        /// <summary>
        /// Polled every frame, so the frame the button is released on is not missed.
        /// </summary>
        public override bool pollingEnabled => true;
        public override bool pollEveryFrame => true;

        public override bool CanInteractWith(GameObject targetGameObject)
        {
            if (!targetGameObject)
                return false;

            var target = targetGameObject.GetComponent<TutorialObjectiveTarget>();
            return target && target.IsObjectiveTarget(this);
        }

        /// <summary>
        /// Done when the left button is released over a target of this objective, or over a child
        /// of one. The first object under the pointer decides.
        /// </summary>
        public override bool PollObjectiveCompleted()
        {
            if (!Input.GetMouseButtonUp(0) || !EventSystem.current)
                return false;

            var results = ListPool<RaycastResult>.Get();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = InputManager.pointerPosition }, results);
            var hit = results.Count > 0 ? results[0].gameObject : null;
            ListPool<RaycastResult>.Return(results);

            var target = hit ? hit.GetComponentInParent<TutorialObjectiveTarget>() : null;
            return target && CanInteractWith(target.gameObject);
        }
    }
}
