using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Base of the parts that sit beside World on its object. World.PrepareWorld calls
    /// OnPrepareWorld on each once the size is known, and World.FlushUpdatedTiles hands every
    /// batched tile change to OnTileUpdate.
    /// </summary>
    public class WorldComponent : MonoBehaviour {
        LazyComponentRef<World> _world;

        protected World world => _world.Get(this);

        public virtual void OnPrepareWorld() {
        }

        public virtual void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
        }
    }
}
