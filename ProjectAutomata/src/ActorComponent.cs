/*
 * Base for actor components: it keeps the actor passed to OnActorAwake, and its world-ready hook
 * does nothing unless overridden.
 */
using UnityEngine;

namespace ProjectAutomata {
    public abstract class ActorComponent : MonoBehaviour, IActorComponent {
        public IActor actor { get; private set; }

        public virtual void OnActorAwake(IActor actor) {
            this.actor = actor;
        }

        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame) {}
    }
}
