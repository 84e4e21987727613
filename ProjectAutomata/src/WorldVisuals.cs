/*
 * Builds and keeps the terrain, water and edge-drape meshes for each square region of the world,
 * and keeps a per-tile flatness texture that the region material reads. Regions are rebuilt
 * through Regenerate: all at once while loading, once per frame for regions marked by tile
 * updates, or one frame after cutouts are added or removed. The shared cutouts list is passed to
 * the mesh generator for every land and water mesh. The GameObjects made for each region are kept
 * by region index, so a rebuild can destroy them first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Diagnostics;

namespace ProjectAutomata {
    public class WorldVisuals : WorldComponent {
        /// <summary>
        /// Alpha 0 marks a flat tile and alpha 1 a wavy one; IsFlat tests only the alpha channel.
        /// </summary>
        public static Color flatTileColor = new Color(0,0,0,0);
        public static Color wavyTileColor = new Color(0,0,0,1);

        [Header("Debugging")] public bool debugFlattening;

        [Header("Chunk material")] public Material regionMaterial;

        [System.NonSerialized] public Texture2D flatTiles;

        [Header("Generation")] public MeshGenerationCore generationCore;

        [Header("Prefabs")]
        public GameObject regionMeshPrefab;

        public GameObject waterMeshPrefab;
        public GameObject drapePrefab;
        public GameObject waterDrapePrefab;

        /// <summary>
        /// Region indices marked by OnTileUpdate; they are rebuilt, then cleared, in the next
        /// Update.
        /// </summary>
        private readonly HashSet<int> modifiedRegions = new HashSet<int>();
        /// <summary>
        /// Region indices gathered by RecreateBucketAt. The same list instance is handed to the
        /// delayed coroutine and cleared when it finishes.
        /// </summary>
        private readonly List<int> pendingBuckets = new List<int>();

        public float bottomHeight = -100;

        [Header("Water")] public float waterDisplacement = -0.15f;

        /// <summary>
        /// Maps each region index to the land and water objects made for it; drapes maps region
        /// indices to the edge drapes.
        /// </summary>
        private readonly Dictionary<int, List<GameObject>> buckets = new Dictionary<int, List<GameObject>>();
        private readonly Dictionary<int, List<GameObject>> drapes = new Dictionary<int, List<GameObject>>();

        private static readonly int PA_WORLD_SIZE = Shader.PropertyToID("_PAWorldSize");
        private static readonly int FLATTEN_TEX = Shader.PropertyToID("_FlattenTex");

        /// <summary>
        /// Tile indices currently cut out. It may hold duplicates when several cutters cover one
        /// tile, and RemoveCutouts takes out one occurrence per index given.
        /// </summary>
        [Header("Debug")] private List<int> cutouts = new List<int>();

        public ITerrainMeshGenerationCore meshGenerator;

        public void Awake() {
            meshGenerator = new CPUTerrainMeshGenerationCore();
        }

        public IEnumerator<WorldLoadState> GenerateMeshes(Biome[] map) {
            Stopwatch sw = Stopwatch.StartNew();
            int regionCount = World.RegionCount * World.RegionCount;
            int regionCounter = 0;
            for (int ry = 0; ry < World.RegionCount; ry++) {
                // Progress is reported once per row, before that row is built; with RegionCount 4
                // the fractions are 0, 0.25, 0.5 and 0.75.
                yield return new WorldLoadState(string.Format(LocalizedTextTable.instance.creatingTheMap, ry),
                    (float) regionCounter / regionCount);

                for (int rx = 0; rx < World.RegionCount; rx++) {
                    Regenerate(rx, ry);
                    regionCounter++;
                }
            }

            sw.Stop();
            UnityEngine.Debug.Log("Generated terrain in " + sw.Elapsed.TotalMilliseconds + " ms");
        }

        /// <summary>
        /// Don't forget to call RemoveCutouts when disabling the object! Won't be done automatically.
        /// </summary>
        public void AddCutouts(List<int> cutouts) {
            // The caller's indices are appended to the shared list, and the affected regions are
            // rebuilt one frame later, not immediately.
            this.cutouts.AddRange(cutouts);
            RecreateBucketAt(cutouts);
        }

        public void RemoveCutouts(List<int> cutouts) {
            for (int i = 0; i < cutouts.Count; i++) {
                // List.Remove drops only the first match, so a tile also cut by another object
                // stays in the list.
                this.cutouts.Remove(cutouts[i]);
            }

            RecreateBucketAt(cutouts);
        }

        public void Regenerate(int rx, int ry) {
            var index = Tile.GetRegionIndex(rx, ry);
            // The region's old objects are destroyed before new ones are made, and the per-region
            // lists are emptied and reused.
            if(buckets.ContainsKey(index)) {
                List<GameObject> indexedBuckets = buckets[index];
                foreach (var buckedGo in indexedBuckets) {
                    Destroy(buckedGo);
                }
                indexedBuckets.Clear();
            }

            if(drapes.ContainsKey(index)) {
                List<GameObject> indexedDrape = drapes[index];
                foreach (var drapeGo in indexedDrape) {
                    Destroy(drapeGo);
                }
                indexedDrape.Clear();
            }
            CreateBucket(rx, ry, regionMeshPrefab);
            // The water mesh is clamped to the water level height and built with tangents.
            CreateBucket(rx, ry, waterMeshPrefab, "Water", World.Water.waterLevel, true);
            // Drapes are made only for regions on the outer border of the world.
            if(rx == 0 || rx == World.RegionCount - 1 || ry == 0 || ry == World.RegionCount - 1) {
                CreateDrape(rx, ry, drapePrefab);
                // The water drape clamp is 12 height levels, the same value as
                // WorldWater.WaterLevel, plus the water displacement and an extra 0.06.
                CreateDrape(rx, ry, waterDrapePrefab, World.Height.levelHeight * 12 + waterDisplacement + 0.06f);
            }
        }

        [System.Obsolete("Use Regenerate(rx, ry)")]
        private void RecreateBucketAt(List<int> affected) {
            var buckets = pendingBuckets;

            for (int i = 0; i < affected.Count; i++) {
                // Maps a tile index to a region index using 32 tiles per region side. With
                // World.Size 128 and RegionCount 4, tile 300 has x 44 and y 2, which gives region
                // 1 + 0 * 4 = 1.
                var bucket = affected[i] % World.Size / 32 + affected[i] / World.Size / 32 * World.RegionCount;

                if (!buckets.Contains(bucket))
                    buckets.Add(bucket);
            }

            // Stopping and restarting the coroutine by name collapses several calls within one
            // frame into one rebuild over the accumulated list.
            StopCoroutine("RecreateBucketAtLater");
            StartCoroutine("RecreateBucketAtLater", buckets);
        }

        [System.Obsolete("Use Regenerate(rx, ry)")]
        private IEnumerator RecreateBucketAtLater(List<int> affectedBuckets) {
            // Waits one frame before rebuilding.
            yield return null;

            for (int i = 0; i < affectedBuckets.Count; i++) {
                // Decodes the region index as rx + ry * RegionCount, the inverse of the packing in
                // RecreateBucketAt.
                var rx = affectedBuckets[i] % World.RegionCount;
                var ry = affectedBuckets[i] / World.RegionCount;

                Regenerate(rx, ry);
            }
            affectedBuckets.Clear();
        }

        private void CreateDrape(int rx, int ry, GameObject prefab, float heightClamp = float.NaN, System.Func<int, int, bool> tileValidator = null) {
            Mesh drape = null;
            // drapes don't need cutouts, as they are only generated on the outer edge of the world.
            drape = meshGenerator.CreateDrape(rx, ry, bottomHeight, heightClamp, tileValidator);

            var bucketName = "Drape " + rx + " " + ry;
            Transform bucket = Instantiate(prefab).transform;
            bucket.name = bucketName;
            // Drapes stay at the origin, unlike region buckets, which are placed at their region's
            // corner.
            bucket.position = Vector3.zero;
            bucket.gameObject.hideFlags = HideFlags.DontSave;
            bucket.parent = ManagerBehaviour<World>.instance.transform;

            bucket.gameObject.GetComponent<MeshFilter>().sharedMesh = drape;

            drapes.GetSafe(Tile.GetRegionIndex(rx, ry)).Add(bucket.gameObject);
        }

        private void CreateBucket(int rx, int ry, GameObject prefab, string prefix = "Bucket", float heightClamp = float.NaN, bool calculateTangents = false) {
            var bucketName = prefix + " " + rx + " " + ry;
            Mesh mesh = null;
            mesh = meshGenerator.Create(World.Height.GetRegionHeights(rx, ry), World.Biomes.GetRegionBiomes(rx, ry), cutouts, heightClamp, calculateTangents);
            mesh.name = bucketName;
            mesh.RecalculateBounds();
            Transform bucket = Instantiate(prefab).transform;
            bucket.name = bucketName;
            // Example: region (2, 1) is placed at (63.5, 0, 31.5).
            bucket.position = new Vector3(rx * 32 - 0.5f, 0, ry * 32 - 0.5f);
            // DontSave keeps these generated objects out of saved scenes.
            bucket.gameObject.hideFlags = HideFlags.DontSave;
            bucket.parent = ManagerBehaviour<World>.instance.transform;

            bucket.gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;

            buckets.GetSafe(Tile.GetRegionIndex(rx, ry)).Add(bucket.gameObject);

            // try-get collider to avoid exceptions
            var collider = bucket.GetComponent<MeshCollider>();
            if(collider) {
                collider.sharedMesh = mesh;
            }
        }

        public override void OnPrepareWorld() {
            base.OnPrepareWorld();

            // One Alpha8 pixel per tile, with point filtering and clamping, so each texel maps to
            // one tile without blending.
            flatTiles = new Texture2D(World.Size, World.Size, TextureFormat.Alpha8, false);
            flatTiles.anisoLevel = 0;
            flatTiles.wrapMode = TextureWrapMode.Clamp;
            flatTiles.filterMode = FilterMode.Point;
        }

        /// <summary>
        /// Only land and water buckets are toggled; drapes are left as they are.
        /// </summary>
        public void SetRegionRenderVisibility(int rx, int ry, bool visibility) {
            var l = buckets.GetSafe(Tile.GetRegionIndex(rx, ry));
            for (int i = 0; i < l.Count; i++) {
                l[i].SetActive(visibility);
            }
        }

        public void SetAllRegionRenderVisibility(bool visibility) {
            for (int ry = 0; ry < World.RegionCount; ry++) {
                for (int rx = 0; rx < World.RegionCount; rx++) {
                    SetRegionRenderVisibility(rx, ry, visibility);
                }
            }
        }

        public void Update() {
            // The flatten texture and the world-size vector (the size and its reciprocal) are
            // pushed to the material and shaders every frame.
            regionMaterial.SetTexture(FLATTEN_TEX, flatTiles);

            Shader.SetGlobalVector(PA_WORLD_SIZE,
                new Vector4(World.Size, World.Size, 1f / World.Size, 1f / World.Size));

            // update modified regions
            int x, y;
            // Each marked region is rebuilt at most once per frame, however many of its tiles
            // changed.
            foreach (var region in modifiedRegions) {
                Tile.GetRegionCoordinates(region, out x, out y);
                Regenerate(x, y);
            }

            modifiedRegions.Clear();
        }

        public override void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
            // Only updates carrying the VISUALS flag lead to a rebuild.
            if((updateMask & WorldUpdateMask.VISUALS) == 0)
                return;
            Tile.GetCoordinates(tile, out int x, out int y);

            Tile.GetRegionForTile(x, y, out int rx, out int ry);
            int index = Tile.GetRegionIndex(rx, ry);

            if (!modifiedRegions.Contains(index)) {
                modifiedRegions.Add(index);
            }

            // recalculate shared edges
            for (int i = 0; i < 4; i++) {
                var nrx = rx + Tile.dir4I[i].x;
                var nry = ry + Tile.dir4I[i].y;

                if (nrx < 0 || nry < 0 || nrx >= World.RegionCount || nry >= World.RegionCount)
                    continue;

                index = Tile.GetRegionIndex(nrx, nry);

                if (!modifiedRegions.Contains(index)) {
                    modifiedRegions.Add(index);
                }
            }
        }

        public bool IsFlat(int x, int y) {
            // Reads the CPU-side copy of the texture.
            return flatTiles.GetPixel(x, y).a == 0;
        }

        public bool IsFlat(int index) {
            Tile.GetCoordinates(index, out int x, out int y);

            return IsFlat(x, y);
        }

        public void SetFlat(IEnumerable<int> tiles, bool flat) {
            Color color = flat ? flatTileColor : wavyTileColor;

            foreach (var tile in tiles) {
                Tile.GetCoordinates(tile, out int x, out int y);
                flatTiles.SetPixel(x, y, color);
            }

            // Apply uploads the texture once, after all pixels are set.
            flatTiles.Apply();
        }

        public System.Collections.IEnumerator SetFlatAfterFrames(IEnumerable<int> tiles, bool flat = true, int frames = 1) {
            for (int i = 0; i < frames; i++) {
                // Waits the given number of frame ends before writing, and is run as a coroutine.
                yield return new WaitForEndOfFrame();
            }
            SetFlat(tiles, flat);
        }

        public void SetFlat(int x, int y, bool flat) {
            // Calls made before OnPrepareWorld has created the texture are ignored.
            if (flatTiles == null)
                return;

            Color color = flat ? flatTileColor : wavyTileColor;

            flatTiles.SetPixel(x, y, color);

            flatTiles.Apply();
        }

        public void SetFlat(int index, bool flat) {
            if (flatTiles == null)
                return;

            Tile.GetCoordinates(index, out int x, out int y);

            SetFlat(x, y, flat);
        }
    }
}
