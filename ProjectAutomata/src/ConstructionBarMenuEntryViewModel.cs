/*
 * Base for construction bar menu entries: every display property defaults to empty, unlocked and
 * active. Subclasses override what they show and implement Invoke to start their action.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class ConstructionBarMenuEntryViewModel : IConstructionBarMenuEntry
    {
        public virtual Sprite image => null;
        /// <summary>
        /// Without an override, the locked image is the normal image.
        /// </summary>
        public virtual Sprite lockedImage => image;
        public virtual bool desaturateLockedImage => true;
        public virtual string name => string.Empty;
        public virtual string description => string.Empty;
        public virtual string cost => string.Empty;
        public virtual bool isActive => true;
        public virtual bool isLocked => false;
        public abstract void Invoke();
    }
}
