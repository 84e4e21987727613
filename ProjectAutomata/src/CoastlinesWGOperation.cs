/*
 * Turns randomly chosen map edges into shoreline: it sets the shore biome and caps heights so the
 * land slopes down toward each chosen edge. Execute picks coastline parameters for the current
 * world size, draws one direction per requested coast from the four edges, and calls
 * GenerateCoastline for each. The chosen directions are stored on the blackboard, and the
 * connections operation excludes those borders. Each coastline reads a one-dimensional noise
 * profile to get a depth for each position along the edge, then walks inward from the edge tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Coastlines")]
    public class CoastlinesWGOperation : WGOperation
    {
        [Serializable]
        public class CoastlineParameters
        {
            public int minWorldSize;
            public NoiseParameters noiseParameters;
            /// <summary>
            /// Tiles past the noise depth that still get the shore biome; their computed height is
            /// clamped to 12.
            /// </summary>
            public int shoreLength = 2;
            public int minSegmentIterations = 5;
            /// <summary>
            /// Base depth, in tiles, that the noise offset is added to.
            /// </summary>
            public int coastLength = 10;
        }

        public enum CoastAmount
        {
            None,
            One,
            Two,
            Three,
            Four
        }

        /// <summary>
        /// Cast to int as the number of coasts: None gives 0 and Four gives 4.
        /// </summary>
        public CoastAmount coastAmount;
        public CoastlineParameters[] coastlines;
        /// <summary>
        /// Set in Execute and read by both generation methods, so Execute must choose it before
        /// they run.
        /// </summary>
        private CoastlineParameters _coastline;

        /// <summary>
        /// Scales the noise amplitude and so the spread of depths along a coast.
        /// </summary>
        public float coastRoughness = 1f;

        private SimplexHeightMap noise = new SimplexHeightMap();

        public const string COASTLINES_BLACKBOARD_ID = "COASTLINES_BLACKBOARD_ID";

        public int[] GenerateCoastlineNoise(int length, NoiseParameters parameters)
        {
            var result = new int[length];
            for (var i = 0; i < length; i++)
            {
                // Sampled at (i, 0) with no offset, so every coastline with the same parameters
                // reads the same profile.
                var sample = noise.Get(i, 0, parameters.frequency, parameters.octaves, parameters.lacunarity,
                    parameters.persistence);
                sample = (sample - .5f) * 2; // from 0..1 to -1..1
                // For example, with coastLength 10, a remapped sample of 0.5, amplitude 4,
                // roughness 1 and exponent 1, the result is 10 + 2 = 12 tiles of depth.
                result[i] = _coastline.coastLength +
                            Mathf.RoundToInt(Mathf.Pow(sample * parameters.amplitude * coastRoughness, parameters.exponent));
            }

            return result;
        }

        private void GenerateCoastline(Direction coastlineDirection)
        {
            var tileIndices = new int[World.Size];
            // Offsets only the index used for the biome write, not the height write. It is -1 for
            // East, -World.Size for North and 0 otherwise.
            var invertOffset = 0;
            switch (coastlineDirection)
            {
                case Direction.South:
                    for (var i = 0; i < tileIndices.Length; i++)
                    {
                        tileIndices[i] = Tile.GetIndex(i, 0);
                    }
                    break;
                case Direction.East:
                    for (var i = 0; i < tileIndices.Length; i++)
                    {
                        tileIndices[i] = Tile.GetIndex(World.Size - 1, i);
                    }

                    invertOffset = -1;
                    break;
                case Direction.North:
                    for (var i = 0; i < tileIndices.Length; i++)
                    {
                        tileIndices[i] = Tile.GetIndex(i, World.Size - 1);
                    }

                    invertOffset = -1 * World.Size;
                    break;
                case Direction.West:
                    for (var i = 0; i < tileIndices.Length; i++)
                    {
                        tileIndices[i] = Tile.GetIndex(0, i);
                    }
                    break;
            }

            var lengths = GenerateCoastlineNoise(tileIndices.Length, _coastline.noiseParameters);

            // The walk starts at the edge and steps in the direction opposite the coast.
            var invertedDirection = Tile.InvertDirection(coastlineDirection);
            for (var i = 0; i < tileIndices.Length; i++)
            {
                var coordinates = Tile.GetCoordinates(tileIndices[i]);
                // Each position covers its depth plus shoreLength tiles.
                for (var j = 0; j < lengths[i] + _coastline.shoreLength; j++)
                {
                    // Coordinates that leave the map are skipped, but the walk still advances.
                    if (Tile.IsValid(coordinates))
                    {
                        var tileIndex = Tile.GetIndex(coordinates);

                        World.Biomes.biomes[tileIndex + invertOffset] = Biome.SHORE;
                        // For example, with depth 12: j = 0 gives height 0, j = 6 gives 6, and any
                        // j ≥ 12 gives 12. Taking the minimum keeps existing tiles that are
                        // already lower.
                        var height = (byte) Mathf.Min(
                            Mathf.Clamp(12 - (lengths[i] - j), 0, 12),
                            World.Height.GetHeightTile(tileIndex));

                        World.Height.SetHeightTile(tileIndex, height);
                    }

                    coordinates += Tile.dir4I[(byte) invertedDirection];
                }
            }
        }

        public override WGResult Execute(WGBlackboard blackboard)
        {
            // An imported heightmap keeps its own edges, so no coast is cut.
            if (ImportHeightmapWGOperation.HeightmapImported(blackboard))
            {
                return WGResult.Success();
            }
            
            // The last entry whose minWorldSize is at most the world size wins; when none match,
            // _coastline keeps its previous value.
            foreach (var t in coastlines)
            {
                if (World.Size >= t.minWorldSize)
                {
                    _coastline = t;
                }
            }

            var possibleDirections = new List<Direction>
                {Direction.South, Direction.East, Direction.North, Direction.West};

            var executedDirections = new List<Direction>();

            // One direction is drawn per requested coast.
            for (var i = 0; i < (int) coastAmount; i++)
            {
                var direction = possibleDirections.RandomItemAndRemove();
                executedDirections.Add(direction);
                GenerateCoastline(direction);
            }

            // A copy of the chosen directions is stored; ConnectionsWGOperation reads it to skip
            // coastal borders.
            blackboard[COASTLINES_BLACKBOARD_ID] = new List<Direction>(executedDirections);

            return WGResult.Success();
        }
    }
}
