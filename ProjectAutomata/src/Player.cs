using System;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// The Player is the main local actor in the world.
    /// </summary>
    public abstract class Player : Actor, IPlayer
    {
        private static IActor _activeActor;
        [SavegameSerialized] [UsedImplicitly] protected Building _hq;
        private LazyComponentRef<HqRelocation> _hqRelocation = new LazyComponentRef<HqRelocation>();

        /// <summary>
        /// The currently active local actor; falls back to the human player.
        /// </summary>
        public static IActor activeActor => _activeActor ?? humanPlayer;

        public static HumanPlayer humanPlayer { get; protected set; }
        public static bool localPlayerExists => activeActor != null;
        
        /// <summary>
        /// Use this to temporarily set the active player in a gameplay scene.
        /// </summary>
        public static void SetActiveActor(IActor actor)
        {
            if (actor == null)
            {
                throw new ArgumentNullException();
            }

            // Setting the human player only clears the override, since activeActor falls back to
            // it.
            if (actor == humanPlayer)
            {
                ClearActiveActor();
                return;
            }
            
            _activeActor = actor;
        }
        
        /// <summary>
        /// Restores the human player as the active player
        /// </summary>
        public static void ClearActiveActor()
        {
            _activeActor = null;
        }

        public override bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile)
        {
            // A scenario may let anyone demolish player and state networks, on top of the base
            // rule.
            return base.CanDemolishNetwork(actor, network, tile) ||
                   ManagerBehaviour<ScenarioManager>.instance.CanAlwaysDemolishPlayerOrStateNetworks();
        }

        /// <summary>
        /// The HqRelocation component enables moving the HQ.
        /// </summary>
        public HqRelocation hqRelocation => _hqRelocation.Get(this);

        public Building hq
        {
            get => _hq;

            set
            {
                // onHqBuilt fires only when the reference changes to a building, never when set to
                // null.
                if (!ReferenceEquals(_hq, value))
                {
                    _hq = value;
                    if (!ReferenceEquals(_hq, null))
                    {
                        onHqBuilt?.Invoke(_hq.GetComponent<Headquarters>());
                    }
                }
            }
        }

        public bool hqBuilt => !ReferenceEquals(hq, null);
        public event Action<Headquarters> onHqBuilt;
    }
}
