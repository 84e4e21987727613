/*
 * Feeds the progress of the Module on this object or a parent to the base animation; Awake looks
 * it up only if none is set.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ModuleProgressSyncedAnimation : ProgressSyncedAnimation
    {
        private Module _module;

        protected override float GetProductionProgress()
        {
            return _module.currentProgress;
        }

        private void Awake()
        {
            if (!this._module)
            {
                this._module = GetComponentInParent<Module>();
            }
        }
    }
}
