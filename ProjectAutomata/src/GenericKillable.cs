using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Default and simple implementation of the IKillable interface.
    /// </summary>
    [SavegameEntityComponent]
    public class GenericKillable : MonoBehaviour, IKillable
    {
        /// <summary>
        /// Determines if the object should be dead.
        /// </summary>
        [SavegameSerialized]
        protected bool _isDead;

        /// <inheritdoc/>
        public bool isDead => _isDead;

        /// <inheritdoc/>
        public virtual void Kill()
        {
            // Kill only sets the flag. Subclasses can override it to add effects.
            _isDead = true;
        }

        /// <inheritdoc/>
        public void Resurrect()
        {
            _isDead = false;
        }
    }
}
