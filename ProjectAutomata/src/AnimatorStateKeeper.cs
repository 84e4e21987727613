/*
 * Makes the assigned Animator keep its controller state when its object is disabled. Awake turns
 * this on, and two Inspector context-menu commands switch it on or off.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AnimatorStateKeeper : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        /// <summary>
        /// The editor calls Reset to fill the field from an Animator on the same object. Awake
        /// assumes the field has been set.
        /// </summary>
        private void Reset()
        {
            _animator = GetComponent<Animator>();
        }

        private void Awake()
        {
            _animator.keepAnimatorControllerStateOnDisable = true;
        }

        [ContextMenu("Enable State Keep On Disable")]
        public void EnableStateKeep()
        {
            _animator.keepAnimatorControllerStateOnDisable = true;
        }

        [ContextMenu("Disable State Keep On Disable")]
        public void DisableStateKeep()
        {
            _animator.keepAnimatorControllerStateOnDisable = false;
        }
    }
}
