/*
 * Routes a UI input module's pointer and button queries through the game's InputManager, by
 * installing itself in Awake as the module's input override on the same object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class RoiInputFacade : BaseInput
    {
        protected override void Awake()
        {
            base.Awake();
            var me = GetComponent<BaseInputModule>();
            if (me)
            {
                me.inputOverride = this;
            }
        }

        public override Vector2 mousePosition => (Vector2) InputManager.pointerPosition;
        public override bool mousePresent => InputManager.pointerPresent;

        public override bool GetButtonDown(string buttonName)
        {
            return InputManager.GetButtonDown(buttonName);
        }

        public override float GetAxisRaw(string axisName)
        {
            // Null or empty axis names return 0 instead of reaching the base lookup; all other
            // names use the base behaviour.
            if (string.IsNullOrEmpty(axisName)) return 0;
            return base.GetAxisRaw(axisName);
        }
    }
}
