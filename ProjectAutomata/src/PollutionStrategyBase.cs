/*
 * Defines the contract for a pollution simulation that PollutionManager drives. Registration calls
 * take grid coordinates rather than tile indices. The update methods run one simulated pass for
 * the given date, and the manager may call them many times per day. The virtual lifecycle hooks do
 * nothing by default.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public abstract class PollutionStrategyBase : MonoBehaviour
    {
        /// <summary>
        /// Raw per-tile data, exposed to other code through PollutionManager.nativeData.
        /// </summary>
        public abstract NativeArray<Color32> nativeData { get; }
        public abstract float GetPollution(int x, int y);
        public abstract void WritePollution(Vector2Int center, float amount, int radius);
        public abstract float GetPassiveCleaning(int x, int y);
        public abstract float GetCleaning(int x, int y);
        public abstract Texture GetTexture();
        public abstract void RegisterPolluter(List<Vector2Int> coords, float rate);
        public abstract void RegisterCleaner(List<Vector2Int> coords, float spread, float rate,
            PollutionManager.Terrain terrain);
        /// <summary>
        /// Paired with RemoveOneTileCleaner; single-tile resource cleaners pass the same amount to
        /// both.
        /// </summary>
        public abstract void RegisterCleanerSingleTile(Vector2Int coord, float amount);
        public abstract void UpdateCleaning(GameDate gd);
        public abstract void UpdatePollution(GameDate gd);
        public abstract void RemovePolluter(List<Vector2Int> list);
        /// <summary>
        /// Callers pass the amount they registered with, computed the same way, so removal can
        /// subtract it.
        /// </summary>
        public abstract void RemoveCleaner(List<Vector2Int> affectedTiles, float amount, PollutionManager.Terrain terrain);
        public abstract void RemoveOneTileCleaner(Vector2Int tile, float amount);
        public abstract void Cleanup();
        public abstract void SetTrafficData(NativeArray<float> trafficData);
        /// <summary>
        /// Called on world ready before the manager marks itself initialized.
        /// </summary>
        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
        }

        /// <summary>
        /// Called after the settlements' initial build, and before every tile is pushed through
        /// OnWorldTileUpdated and the first updates run.
        /// </summary>
        public virtual void OnWorldLateBecameReady(bool isLoadedFromSavegame)
        {
        }

        public virtual void OnWorldTileUpdated(int tile, WorldUpdateMask mask)
        {
        }

        public virtual void OnEventEffectApplied(WorldEventEffectType type, Region region)
        {
        }
    }
}
