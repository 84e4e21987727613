/*
 * A base for components under a Settlement. Awake finds the parent Settlement, which then serves
 * as the owning actor and the source of config. The actor lifecycle hooks are empty and meant to
 * be overridden.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class SettlementBehaviour : MonoBehaviour, IActorComponent
    {
        public Settlement settlement { get; private set; }
        
        public SettlementConfig config => settlement.config;

        protected virtual void Awake()
        {
            settlement = GetComponentInParent<Settlement>();
        }

        public IActor actor => settlement;
        
        public virtual void OnActorAwake(IActor actor) {}
        
        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame) {}
    }
}
