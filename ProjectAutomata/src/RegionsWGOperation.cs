/*
 * A world-generation step that turns land into named regions. It labels land and water into
 * 4-connected blobs and makes each land blob a RegionGroup. It places centers from a texture mask
 * when the named texture exists, falling back to a random count if that fails. Groups left without
 * a center are folded into the group owning the nearest center, then TileMapper assigns every land
 * and water tile to a region. Finally, borders are generated, border tiles are shared on the
 * blackboard, and each region is registered with RegionManager under the next settlement name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Regions")]
    public class RegionsWGOperation : WGOperation
    {
        /// <summary>
        /// Blackboard key for the HashSet of all border tiles produced by Execute.
        /// </summary>
        public const string BORDER_TILES_BLACKBOARD_ID = "BORDER_TILES_BLACKBOARD_ID";
        private const int MAX_PREDEFINED_REGION_COUNT = 64;

        /// <summary>
        /// Texture looked up through the blackboard's textureMapImporter; if no such file exists,
        /// random placement is used.
        /// </summary>
        [SerializeField] private string _textureName;

        public int minRegionCount = 3;

        /// <summary>
        /// Per-map-size count ranges; the entry with the largest mapSize not above the world size
        /// is used.
        /// </summary>
        public List<RegionCountInfo> regionCount;
        public RegionGeneratorTileEvaluationParameters tileEvaluationParameters = new RegionGeneratorTileEvaluationParameters
            {
                samplingStep = 16,
                evaluationRadius = 16,
                clearAreaAroundCenterMinRadius = 5,
                clearAreaAroundCenterTileWeight = 0.01f,
                distanceBetweenRegionCentersMaxScore = 100
            };
        /// <summary>
        /// Noise offsets shift tile coordinates by up to about this many tiles when choosing the
        /// nearest center, which makes borders wavy.
        /// </summary>
        public float borderNoiseAmplitude = 10;
        public float borderNoiseFrequency = 0.02f;

        public float borderRendererThickness = 0.5f;

        public GeneralLocalizations generalLocalizations;

        public string TextureName
        {
            get => _textureName;
            set => _textureName = value;
        }

        private SettlementNameList settlementNames => GameParametersManager.instance.world.settlementNames;

        /// <summary>
        /// Samples the texture bilinearly at each tile's normalized position. A tile is marked when
        /// red and blue are at least 0.5 and green is below 0.5.
        /// </summary>
        public static bool[] GetTextureData(int worldSize, Texture2D texture)
        {
            bool[] textureData = new bool[worldSize * worldSize];
            for (int x = 0; x < worldSize; x++)
            for (int y = 0; y < worldSize; y++)
            {
                Color c = texture.GetPixelBilinear((float) x / worldSize, (float) y / worldSize);
                textureData[Tile.GetIndex(x, y, worldSize)] = c.r >= 0.5f && c.g < 0.5f && c.b >= 0.5f;
            }

            return textureData;
        }

        public static int GetRegionCount(int worldSize, bool[] textureData)
        {
            var blobs = new BlobLabeler<bool>(worldSize, Tile.GetDirections4(worldSize));
            blobs.DoLabel(t => textureData[t], (label1, label2) => label1 == label2);
            // Only 4-connected marked blobs of at least four tiles count, so stray specks in the
            // mask are ignored.
            return blobs.GetBlobs(true).Count(b => b.tiles.Count >= 4);
        }

        private BlobType LabelTile(int tile)
        {
            if (World.Water.IsWater(tile)) return BlobType.Water;
            return BlobType.Land;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip entries. Each group without regions is
        /// removed, and its tiles are added to the group holding the region center nearest to its
        /// first enumerated tile.
        /// </summary>
        private void MergeEmptyGroups(IList<RegionGroup> groups)
        {
            for (int i = groups.Count - 1; i >= 0; --i)
            {
                RegionGroup empty = groups[i];
                if (empty.regions.Count > 0) continue;

                groups.RemoveAt(i);

                Int2 firstTile = Tile.GetCoordinates(empty.tiles.ElementAt(0));
                float minDistance = float.PositiveInfinity;
                RegionGroup closestGroup = null;
                foreach (RegionGroup group in groups)
                foreach (WGRegionData region in group.regions)
                {
                    float distance = DistanceMetrics.Euclidean(firstTile, region.center);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        closestGroup = group;
                    }
                }

                foreach (int tile in empty.tiles)
                    closestGroup.tiles.Add(tile);
            }
        }

        /// <summary>
        /// The mask blob count becomes the preferred count with a minimum of 1. Every marked tile
        /// lying on land is a candidate, so the mask limits where centers go rather than placing
        /// one per blob.
        /// </summary>
        private WGResult GenerateRegionsFromTexture(Texture2D texture, List<RegionGroup> regionGroups)
        {
            bool[] textureData = GetTextureData(world.size, texture);
            int parsedRegionCount = GetRegionCount(world.size, textureData);
            if (parsedRegionCount > MAX_PREDEFINED_REGION_COUNT)
                return WGResult.Fail($"Cannot have more than {MAX_PREDEFINED_REGION_COUNT} regions");

            var regionGenerator = new RegionGenerator(1, parsedRegionCount, tileEvaluationParameters,
                generalLocalizations);

            var evaluations = new List<RegionGenerator.RegionEvaluation>();
            for (int t = 0; t < World.SizeIndex; ++t)
            {
                if (!textureData[t]) continue;
                foreach (RegionGroup group in regionGroups)
                {
                    if (!group.tiles.Contains(t)) continue;
                    evaluations.Add(new RegionGenerator.RegionEvaluation(Tile.GetCoordinates(t), group));
                    break;
                }
            }

            return regionGenerator.GenerateRegions(regionGroups, evaluations);
        }

        /// <summary>
        /// Entries are tried from largest mapSize down. With entries for 256 and 512 on a 384
        /// world, the 256 range is used. If none fits, count stays 0 and is raised to
        /// minRegionCount.
        /// </summary>
        private WGResult GenerateRandomRegions(List<RegionGroup> regionGroups)
        {
            int count = 0;
            var orderedRegionCount = new List<RegionCountInfo>(regionCount);
            orderedRegionCount.Sort((x, y) => y.mapSize.CompareTo(x.mapSize));
            foreach (RegionCountInfo info in orderedRegionCount)
            {
                if (world.size < info.mapSize) continue;
                count = info.count.RandomInRange();
                break;
            }

            count = Mathf.Max(count, minRegionCount);
            var regionGenerator = new RegionGenerator(minRegionCount, count, tileEvaluationParameters,
                generalLocalizations);
            return regionGenerator.GenerateRegions(regionGroups);
        }

        public override WGResult Execute(WGBlackboard blackboard)
        {
            var regions = new BlobLabeler<BlobType>(World.Size, Tile.dir4);
            regions.DoLabel(LabelTile, (label1, label2) => label1 == label2);

            var regionGroups = new List<RegionGroup>();
            foreach (TileBlob<BlobType> blob in regions.GetBlobs(BlobType.Land))
                regionGroups.Add(new RegionGroup(blob.tiles));

            // A texture result that fails, for too many blobs or no candidates, is retried with
            // random placement; only a random failure ends the step.
            if (blackboard.textureMapImporter.TextureFileExists(_textureName))
            {
                Texture2D texture = blackboard.textureMapImporter.LoadTexture(_textureName);
                WGResult result = GenerateRegionsFromTexture(texture, regionGroups);
                if (!result.successful)
                {
                    result = GenerateRandomRegions(regionGroups);
                    if (!result.successful) return result;
                }
            }
            else
            {
                WGResult result = GenerateRandomRegions(regionGroups);
                if (!result.successful) return result;
            }

            // Must run after center placement and before tile mapping, since MapLandTiles assigns
            // each tile to a region of its own group.
            MergeEmptyGroups(regionGroups);

            var tileMapper = new TileMapper(borderNoiseAmplitude, borderNoiseFrequency);
            tileMapper.DoMapTiles(regionGroups, regions);

            HashSet<int> borderTiles = new HashSet<int>();
            // The set is stored before it is filled; the loop below adds to this same instance.
            blackboard[BORDER_TILES_BLACKBOARD_ID] = borderTiles;
            foreach (RegionGroup group in regionGroups)
            foreach (WGRegionData region in group.regions)
            {
                // Borders are generated before CreateRegion so the lists copied by ToList already
                // contain them.
                region.GenerateBorders(borderRendererThickness);
                foreach (int tile in region.borderTiles) borderTiles.Add(tile);
                RegionManager.instance.CreateRegion(settlementNames.Next(), Tile.GetIndex(region.center),
                    region.tiles.ToList(), region.borders.ToList());
            }

            return WGResult.Success();
        }

        /// <summary>
        /// Serializable so the count table can be edited on the asset; count is drawn with
        /// RandomInRange.
        /// </summary>
        [Serializable]
        public class RegionCountInfo
        {
            public int mapSize;
            public RangedInt count;
        }
    }
}
