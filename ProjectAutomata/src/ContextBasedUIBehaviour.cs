/*
 * Base for components that sit beside a ContextBasedUI, as RequireComponent enforces, and reach it
 * through master, which is fetched on first access and then cached.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [RequireComponent(typeof(ContextBasedUI))]
    public abstract class ContextBasedUIBehaviour : MonoBehaviour
    {
        private ContextBasedUI _master;
        public ContextBasedUI master
        {
            get
            {
                if(_master == null)
                {
                    _master = GetComponent<ContextBasedUI>();
                }

                return _master;
            }
        }
    }
}
