/*
 * Base for effects that act when pollution on a fixed set of tiles reaches pollutionThreshold, as
 * tested by PassivePollutionEffectManager. On Start a subclass supplies the tiles and the effect
 * asks the manager for an id. If the manager isn't initialized yet, registration is skipped and
 * the manager registers every existing effect when the world becomes ready. OnDestroy unregisters
 * by that id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class PassivePollutionEffect : MonoBehaviour
    {
        public float pollutionThreshold;
        public List<int> affectedTiles { get; protected set; }
        public uint effectId { get; private set; }

        public abstract void ApplyEffect();
        protected abstract List<int> GenerateAffectedTiles();

        protected virtual void Start()
        {
            affectedTiles = GenerateAffectedTiles();
            RegisterEffect();
        }

        public void RegisterEffect()
        {
            if(ManagerBehaviour<PassivePollutionEffectManager>.instance.initialized)
                effectId = ManagerBehaviour<PassivePollutionEffectManager>.instance.RegisterEffect(this);
        }

        public void UnregisterEffect()
        {
            ManagerBehaviour<PassivePollutionEffectManager>.instance?.UnregisterEffect(effectId);
        }

        protected void OnDestroy()
        {
            UnregisterEffect();
        }
    }
}
