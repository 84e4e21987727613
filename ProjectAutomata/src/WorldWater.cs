/*
 * Keeps two bits per tile, water and partial water, derived from edge heights against a fixed
 * water level. Connected water tiles are grouped into water bodies on a thread-pool thread. Tile
 * updates mark the bodies dirty; Update starts one background job at a time and, once the job
 * signals, swaps the newly built collection in for the current one. OnPrepareWorld must run before
 * any tile query.
 */
using System;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata {
    public class WorldWater : WorldComponent {
        [Header("Debugging")] public bool debugWater;
        public bool debugPartialWater;
        public bool debugWaterBodies;

        public const byte WaterLevel = 12;

        /// <summary>
        /// Bit 0 marks water and bit 1 marks partial water.
        /// </summary>
        [System.NonSerialized] private NBitDataMap water;

        /// <summary>
        /// World height of the water surface: 12 height levels plus the visual displacement.
        /// </summary>
        public float waterLevel => world.height.levelHeight * WaterLevel + world.visuals.waterDisplacement;
        public WaterBodyCollection waterBodies => _waterBodies;
        
        
        private WaterBodyCollection _waterBodies = new WaterBodyCollection();
        /// <summary>
        /// Filled by the background job while _waterBodies stays readable; Update swaps the two.
        /// </summary>
        private WaterBodyCollection _waterBodiesInGeneration = new WaterBodyCollection();
        private bool waterBodiesDirty;
        private AutoResetEvent waterBodyUpdateDone;
        public bool IsWater(int index) {
            return water.Get(index, 0);
        }

        public bool IsPartiallyWater(int index) {
            return water.Get(index, 1);
        }

        public void SetWater(int index, bool state) {
            water.Set(index, 0, state);
        }

        public void SetPartiallyWater(int index, bool state) {
            water.Set(index, 1, state);
        }

        public void Update() {
            // A new job starts only when none is running. Changes made during a job leave the flag
            // set, so another job follows once the finished one is swapped in.
            if (waterBodiesDirty && waterBodyUpdateDone == null) {
                waterBodyUpdateDone = new AutoResetEvent(false);
                ThreadPool.QueueUserWorkItem(RecalculateWaterBodies);
                waterBodiesDirty = false;
            }

            // WaitOne(0) polls without blocking.
            if(waterBodyUpdateDone != null && waterBodyUpdateDone.WaitOne(0)) {
                var old = _waterBodies;
                _waterBodies = _waterBodiesInGeneration;
                _waterBodiesInGeneration = old;
                // The old collection is cleared and reused as the next build target.
                _waterBodiesInGeneration.Clear();
                waterBodyUpdateDone = null;
            }
        }
        /// <summary>
        /// Only call this after the world is fully generated, and should be ran in a main-thread independent thread (threadpool).
        /// </summary>
        private void RecalculateWaterBodies(object state) {
            try {
                var labler = new BlobLabeler<BlobType>(World.Size, Tile.dir4);
                labler.DoLabel((tile) => World.Water.IsWater(tile) ? BlobType.Water : BlobType.Land, (label1, label2) => label1 == label2);
                foreach(var blob in labler.GetBlobs(BlobType.Water)) {
                    _waterBodiesInGeneration.AddWaterBody(blob.tiles);
                }
            }catch(Exception e) {
                Debug.LogException(e);
            }finally {
                // The event is signalled even when labelling throws, so Update and OnDestroy are
                // not left waiting.
                waterBodyUpdateDone.Set();
            } 
        }

        public void SetWaterData(uint[] data) {
            water.data = data;
        }

        public uint[] GetWaterData() {
            return water.data;
        }

        public int GetWaterDepth(int index) {
            // Example: a tile whose lowest edge height is 9 has depth 3.
            return WaterLevel - world.height.GetEdgeMinHeight(index);
        }

        public override void OnPrepareWorld() {
            base.OnPrepareWorld();

            water = new NBitDataMap(2);
            water.Init();
            waterPlane = new Plane(Vector3.up, Vector3.zero + Vector3.up * World.Water.waterLevel);
        }

        public override void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
            if((updateMask & WorldUpdateMask.WATER) == 0)
                return;

            DoTileUpdate(tile, updateMask);
        }

        private void DoTileUpdate(int tile, WorldUpdateMask updateMask) {
            var minHeight = World.Height.GetEdgeMinHeight(tile);
            var maxHeight = World.Height.GetEdgeMaxHeight(tile);

            // A tile is water when its lowest edge is at level 11 or below, and partially water
            // when its edges span exactly from 11 to 12.
            World.Water.SetWater(tile, World.Height.GetEdgeMinHeight(tile) <= WaterLevel - 1);
            World.Water.SetPartiallyWater(tile, minHeight == WaterLevel - 1 && maxHeight == WaterLevel);
            waterBodiesDirty = true;
        }

        public Plane waterPlane;

        private void OnDestroy() {
            if(waterBodyUpdateDone != null) {
                // Blocks until any running job has signalled.
                waterBodyUpdateDone.WaitOne();
            }
        }
    }
}
