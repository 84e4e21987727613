/*
 * Keeps two per-tile traffic states: a decaying heat value and a table of tiles locked by a
 * vehicle. HeatUp sets a tile to full heat, and FixedUpdate cools every heated tile each physics
 * step, dropping it once its heat reaches zero. The heatmapTiles list and the heatedTiles bit
 * array must stay in step. Locks map a tile to its TrafficTileLocker, and gridLockTiles lists the
 * same keys for indexed iteration. Awake must size the per-tile arrays before any other call, and
 * loading runs Deserialize and then AfterSavegameLoad.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    public class TrafficLayerModule : ConnectivityNetworkLayerModule
    {
        [Header("Config")]
        [Tooltip("Heat cooling in units/s (max value of unity is 255, min is 0)")]
        public ushort cooling = 21845;
        /// <summary>
        /// Tiles with nonzero heat, in heating order; each appears once because HeatUp adds only
        /// frozen tiles.
        /// </summary>
        private List<int> heatmapTiles = new List<int>();
        private static bool[] isIntersectionLookup;
        private ushort[] heatmap;

        /// <summary>
        /// Locked tiles and their lockers; gridLockTiles holds the same keys as a list that
        /// FixedUpdate walks by index.
        /// </summary>
        private Dictionary<int, TrafficTileLocker> gridLocks = new Dictionary<int, TrafficTileLocker>();
        private List<int> gridLockTiles = new List<int>();
        /// <summary>
        /// One bit per tile, set while the tile is in heatmapTiles; a cleared bit makes GetHeat
        /// return 0 whatever value heatmap still holds.
        /// </summary>
        private BitArray heatedTiles;

        static TrafficLayerModule()
        {
            // Six vertices forming two triangles that cover a unit square around a tile centre,
            // used by the debug overlay.
            offsets = new Vector3[]
            {
                new Vector3( -.5f, 0, -.5f),
                new Vector3( -.5f, 0,  .5f),
                new Vector3(  .5f, 0,  .5f),
                new Vector3(  .5f, 0,  .5f),
                new Vector3(  .5f, 0, -.5f),
                new Vector3( -.5f, 0, -.5f)
            };

            // Indexed by the connectivity byte in IsIntersection; the table has 256 entries, so
            // every byte value 0..255 is covered.
            isIntersectionLookup = new bool[256];
            for (int i = 0; i < isIntersectionLookup.Length; i++)
            {
                var junctionState = ConnectivityUtils.GetJunctionState((byte) i);
                isIntersectionLookup[i] = (junctionState != JunctionState.CORNER &&
                                           junctionState != JunctionState.DEAD_END &&
                                           junctionState != JunctionState.STRAIGHT &&
                                           junctionState != JunctionState.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Heating a tile that is already hot only resets its value to the maximum, so the list
        /// never gains duplicates.
        /// </summary>
        public void HeatUp(int tile)
        {
            if (IsFrozen(tile))
            {
                heatmapTiles.Add(tile);
                heatedTiles.Set(tile, true);
            }

            heatmap[tile] = (ushort) ushort.MaxValue;
        }

        public float GetHeat(int tile)
        {
            if (heatedTiles.Get(tile))
                return heatmap[tile] / (float) ushort.MaxValue;
            return 0;
        }

        public bool IsFrozen(int tile)
        {
            return !heatedTiles.Get(tile);
        }

        [Header("Debug")] [SerializeField] private bool heatmapDebugDraw;
        [SerializeField] private Material debugMaterial;

        static Vector3[] offsets;

        /// <summary>
        /// Debug overlay drawn with immediate-mode GL: green squares for locked tiles sit slightly
        /// above red squares whose intensity is the tile's heat.
        /// </summary>
        public void OnRenderObject()
        {
            if (!heatmapDebugDraw)
                return;

            foreach (var kvPair in gridLocks)
            {
                debugMaterial.color = new Color(0, 1, 0, 1.0f);
                debugMaterial.SetPass(0);

                var height = World.Height.GetEdgeMaxHeight(kvPair.Key) * World.Height.levelHeight;
                var pos = Tile.GetPositionTileCenter(kvPair.Key);
                pos.y = height + 0.31f;

                GL.Begin(GL.TRIANGLES);
                for (int i = 0; i < offsets.Length; i++)
                    GL.Vertex(pos + offsets[i]);
                GL.End();
            }

            foreach (var item in heatmapTiles)
            {
                debugMaterial.color = new Color(GetHeat(item), 0, 0, 1);
                debugMaterial.SetPass(0);

                var height = World.Height.GetEdgeMaxHeight(item) * World.Height.levelHeight;
                var pos = Tile.GetPositionTileCenter(item);
                pos.y = height + 0.3f;

                GL.Begin(GL.TRIANGLES);
                for (int i = 0; i < offsets.Length; i++)
                    GL.Vertex(pos + offsets[i]);
                GL.End();
            }
        }

        public void FixedUpdate()
        {
            // Cooling per fixed step, rounded up so any nonzero rate removes at least one unit;
            // with a 0.02 s step, 21845 * 0.02 = 436.9 becomes 437.
            var cool = Mathf.CeilToInt(cooling * Time.fixedDeltaTime);

            // Removals are collected here and applied after the loop, so the indexed walk over
            // heatmapTiles does not skip entries; the pooled list is cleared and reused for the
            // lock pass below.
            var toRemove = ListPool<int>.Get();

            for (int i = 0; i < heatmapTiles.Count; i++)
            {
                var tileData = heatmapTiles[i];

                // Computed as an int so the subtraction can go below zero instead of wrapping the
                // ushort.
                int heat = heatmap[tileData];
                heat -= cool;

                if (heat <= 0)
                {
                    toRemove.Add(tileData);
                }
                else
                {
                    heatmap[tileData] = (ushort) heat;
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                var tileData = toRemove[i];
                heatedTiles.Set(tileData, false);
                heatmapTiles.Remove(tileData);
            }
            
            toRemove.Clear();

            for (int i = 0; i < gridLockTiles.Count; i++)
            {
                var key = gridLockTiles[i];

                // A key whose lock is gone is dropped in place, and i-- makes the next iteration
                // revisit the index that now holds the following key.
                if(!gridLocks.TryGetValue(key, out var locker))
                {
                    gridLockTiles.RemoveAt(i--);
                    continue;
                }
                // A lock whose vehicle is null is treated as a deadlock and released after this
                // loop.
                if (locker.vehicle == null)
                {
                    Debug.LogError("Traffic deadlock detected! Trying to resolve the issue...");
                    toRemove.Add(key);
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                var tileData = toRemove[i];
                gridLocks.Remove(tileData);
                gridLockTiles.Remove(tileData);
            }
            ListPool<int>.Return(toRemove);
        }

        public bool TryGetLocker(int tile, out TrafficTileLocker locker)
        {
            return gridLocks.TryGetValue(tile, out locker);
        }
        
        public TrafficTileLocker GetLocker(int tile)
        {
            return gridLocks[tile];
        }

        public bool IsTileLocked(int tile)
        {
            return gridLocks.ContainsKey(tile);
        }

        public bool IsIntersection(int tile)
        {
            // The connectivity value indexes the 256-entry table built in the static constructor.
            return isIntersectionLookup[(int) layer.GetConnectivity(tile)];
        }
        
        /// <summary>
        /// Locking is re-entrant per vehicle: a tile already held by locker.vehicle returns true
        /// without adding a new entry, and a tile held by any other vehicle returns false.
        /// </summary>
        public bool TryLockTile(int tile, TrafficTileLocker locker)
        {
            if (gridLocks.TryGetValue(tile, out var tileLocker))
                return tileLocker.vehicle == locker.vehicle;

            gridLockTiles.Add(tile);
            gridLocks.Add(tile, locker);
            return true;
        }

        public void Unlock(int tile)
        {
            if (IsTileLocked(tile))
            {
                gridLocks.Remove(tile);
                gridLockTiles.Remove(tile);
            }
        }

        /// <summary>
        /// Layout: heat count, lock count, then an int tile and a ushort heat per heated tile, then
        /// per lock an int tile, 16 GUID bytes and the direction as three floats; Deserialize reads
        /// in the same order.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(heatmapTiles.Count);
            writer.Write(gridLocks.Count);
            foreach (var tileData in heatmapTiles)
            {
                writer.Write(tileData);
                writer.Write(heatmap[tileData]);
            }

            foreach (var kv in gridLocks)
            {
                writer.Write(kv.Key);
                // Vehicles are written as GUIDs, and AfterSavegameLoad maps those GUIDs back to
                // vehicle objects.
                writer.Write(GuidMapper.instance.GetGUIDForObject(kv.Value.vehicle).ToByteArray());
                writer.Write(kv.Value.direction.x);
                writer.Write(kv.Value.direction.y);
                writer.Write(kv.Value.direction.z);
            }
        }

        private struct SavegameTrafficLock
        {
            public System.Guid vehicleGuid;
            public Vector3 dir;
        }

        public override void Deserialize(BinaryReader reader)
        {
            var heatmapCount = reader.ReadInt32();
            var gridLockCount = reader.ReadInt32();
            gridLocks.Clear();
            heatedTiles.SetAll(false);
            gridLockGuidMap = new Dictionary<int, SavegameTrafficLock>();

            for (int i = 0; i < heatmapCount; i++)
            {
                var tile = reader.ReadInt32();
                var heat = reader.ReadUInt16();
                heatmap[tile] = heat;
                heatedTiles.Set(tile, true);
                heatmapTiles.Add(tile);
            }

            // Locks are parked in gridLockGuidMap and resolved into gridLocks in
            // AfterSavegameLoad; only their keys go into gridLockTiles now.
            for (int i = 0; i < gridLockCount; i++)
            {
                int key = reader.ReadInt32();
                var guid = new System.Guid(reader.ReadBytes(16));
                float x = reader.ReadSingle();
                float y = reader.ReadSingle();
                float z = reader.ReadSingle();

                gridLockGuidMap.Add(key, new SavegameTrafficLock {dir = new Vector3(x,y,z), vehicleGuid = guid});
                gridLockTiles.Add(key);
            }
        }

        private Dictionary<int, SavegameTrafficLock> gridLockGuidMap;

        /// <summary>
        /// Turns each saved lock into a TrafficTileLocker for its resolved vehicle; a GUID that
        /// maps to no Vehicle is logged and skipped, and the temporary map is released afterwards.
        /// </summary>
        public override void AfterSavegameLoad()
        {
            foreach (var kv in gridLockGuidMap)
            {
                if (GuidMapper.instance.TryGetObjectByGUID(kv.Value.vehicleGuid, out Vehicle vehicle))
                {
                    gridLocks.Add(kv.Key, new TrafficTileLocker(vehicle, kv.Value.dir));
                }
                else
                {
                    Debug.LogError($"Could not resolve vehicle for guid {kv.Value}");
                }
            }
            gridLockGuidMap = null;
        }

        /// <summary>
        /// Sizes the heat bits and heat values to one entry per world tile index, which every
        /// tile-indexed method relies on.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            heatedTiles = new BitArray(World.SizeIndex);
            heatmap = new ushort[World.SizeIndex];
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
        }
    }
}
