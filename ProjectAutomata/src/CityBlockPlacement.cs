/*
 * Measures free space around the building ring by ring to find how far a city block can extend in
 * each direction. A side ends at an off-map, road or blocked tile, while tagged buildings are
 * passed over. Ring tiles come from FillTilesOnOffset and are sorted into sides by their position
 * in the ring. The four extents are capped, and the shorter axis is then set to two tiles on one
 * side and one on the other. If the block is not a corner, a closed road loop of roadTier is
 * placed around it for the building's settlement. The saved roadInitialized flag makes this run at
 * most once per building.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameEntityComponent]
    public class CityBlockPlacement : BuildingBehaviour {
        /// <summary>
        /// Saved so the road is not placed again after loading.
        /// </summary>
        [SavegameSerialized] protected bool roadInitialized;

        [Header("Configuration")]
        [Tooltip("Maximum size of a city block. MOVE THIS TO SOMEWHERE ELSE.")]
        public int MaxSizeOfCityBlock = 3;
        [GameDataObjectProperty(typeof(BuildingTag))]
        [Tooltip("Specify which tag should the building have to create blocks of.")]
        public BuildingTag buildingTag;

        [Tooltip("The road tier that should be used for the road around the city block.")]
        public int roadTier;

        private void OnBuildingCreated() {
            if (this.roadInitialized) return;
            this.roadInitialized = true;

            var mainTile = Tile.GetIndex(this.building.transform.position);
            var mainCoords = Tile.GetCoordinates(mainTile);
            // Can grow inside the loop, so the scan reaches farther when a side stops early.
            var radiusSize = this.MaxSizeOfCityBlock;
            var minSize = this.MaxSizeOfCityBlock;
            // sides from clock wise: 0 = south, 1 = east, 2 = north, 3 = west
            // When -1 we didn't finish scanning current side yet
            var sides = new[] { -1, -1, -1, -1 };
            // Stays true only if no side ends at an off-map or blocked tile and all four sides are
            // found; roads are placed only when it is false.
            var isCorner = true;

            for (var radius = 1; radius < radiusSize; ++radius) {
                // Ring of Chebyshev radius r around the building, 8r tiles, starting at its
                // south-west corner.
                var tiles = this.FillTilesOnOffset(mainTile, radius);

                for (var i = 0; i < tiles.Length; ++i) {
                    //skip corners
                    if (this.IsCornerTile(i, radius)) continue;
                    var tile = tiles[i];
                    var tileCoords = Tile.GetCoordinates(tile);
                    // Check for every boundary  but ignore is side is already occupied
                    if (sides[2] != -1 && tileCoords.y >= mainCoords.y + sides[2]) continue;
                    if (sides[0] != -1 && tileCoords.y <= mainCoords.y - sides[0]) continue;
                    if (sides[1] != -1 && tileCoords.x >= mainCoords.x + sides[1]) continue;
                    if (sides[3] != -1 && tileCoords.x <= mainCoords.x - sides[3]) continue;

                    // -1 means the tile is free and the side keeps growing.
                    var validRadius = -1;
                    // An off-map tile ends the side on the previous ring.
                    if (!Tile.IsValid(tile)) {
                        validRadius = radius - 1;
                        isCorner = false;
                    } else {
                        var buildingOnTile = BuildingManager.instance.GetBuilding(tile);
                        // Buildings carrying buildingTag are passed over; an existing road ends
                        // the side on this ring, while a blocked tile ends it one ring earlier.
                        if (buildingOnTile == null || !buildingOnTile.HasTag(this.buildingTag)) {
                            if (ConnectivityNetworks.Road.realityLayer.At(tile)) validRadius = radius;
                            else if (World.Block.IsBlocked(tile, BlockReason.CantBuildNetwork) ||
                                     World.Block.IsBlocked(tile, BlockReason.CantBuild)) {
                                validRadius = radius - 1;
                                isCorner = false;
                            }
                        }
                    }

                    if (validRadius <= -1) continue;

                    // Only the first hit per side counts; later hits on the same side are ignored.
                    if (this.IsNorthernTile(i, radius) && sides[2] == -1) {
                        sides[2] = validRadius;
                        // E.g. minSize 3 and a side found at 1 extends radiusSize by 3 - 1 + 1 = 3
                        // rings.
                        if (sides[2] < minSize) radiusSize += minSize - sides[2] + 1;
                    }

                    if (this.IsEasternTile(i, radius) && sides[1] == -1) {
                        sides[1] = validRadius;
                        if (sides[1] < minSize) radiusSize += minSize - sides[1] + 1;
                    }

                    if (this.IsSouthernTile(i, radius) && sides[0] == -1) {
                        sides[0] = validRadius;
                        if (sides[0] < minSize) radiusSize += minSize - sides[0] + 1;
                    }

                    if (!this.IsWesternTile(i, radius) || sides[3] != -1) continue;
                    sides[3] = validRadius;
                    if (sides[3] < minSize) radiusSize += minSize - sides[3] + 1;
                }

                // Stops scanning once all four sides are found.
                if (sides[3] != -1 && sides[1] != -1 && sides[2] != -1 && sides[0] != -1) break;
            }

            // Make sure the city block is complete (we scanned everywhere)
            if (sides[3] == -1 || sides[1] == -1 || sides[2] == -1 || sides[0] == -1) isCorner = false;

            // make sure each side has at least 1 empty tile, otherwise it makes no sense
            for (var i = 0; i < sides.Length; ++i) {
                // With minSize 3, a missing side becomes 2 and a found side is capped at 2.
                if (sides[i] == -1) sides[i] = minSize - 1;
                else sides[i] = Mathf.Min(sides[i], minSize - 1);
            }

            // Make sure it's always square and that area is at least 4
            if (sides[1] + sides[3] > 2f && sides[2] + sides[0] > 2f) {
                // Make sure longest side is 2
                if (sides[1] + sides[3] < sides[2] + sides[0]) {
                    // Reached when east plus west is shorter than north plus south: that axis
                    // becomes 2 + 1, favouring the side that exceeded 1, and the other axis is
                    // untouched.
                    if (sides[1] > 1) {
                        sides[1] = 2;
                        sides[3] = 1;
                    } else if (sides[3] > 1) {
                        sides[3] = 2;
                        sides[1] = 1;
                    }
                } else {
                    // Reached when the east-west span is at least as long: the north-south axis is
                    // set the same way.
                    if (sides[2] > 1) {
                        sides[2] = 2;
                        sides[0] = 1;
                    } else if (sides[0] > 1) {
                        sides[0] = 2;
                        sides[2] = 1;
                    }
                }

                // Don't place roads when it's a corner as we'd have a ton of roads there
                if (!isCorner) {
                    // E.g. a building at x 10 with west 1 and east 2 gives startX 10 and endX 12.
                    var startX = mainCoords.x - sides[3] + 1;
                    var startY = mainCoords.y - sides[0] + 1;
                    var endX = mainCoords.x + sides[1];
                    var endY = mainCoords.y + sides[2];

                    // The rectangle is widened by one tile; MakePath covers minX to maxX - 1, so
                    // with the example above the loop runs over x 9 to 12.
                    var path = this.MakePath(startX - 1, startY - 1, endX + 1, endY + 1);
                    // Placement errors are logged rather than thrown; roadInitialized is already
                    // set, so no retry happens.
                    try {
                        ConnectivityUtils.PlacePath(ConnectivityNetworks.Road.realityLayer, path.ToList(),
                            this.roadTier,
                            this.building.settlement);
                    } catch (Exception e) {
                        Debug.LogError(e);
                    }
                }
            }
        }

        /// <summary>
        /// Lists perimeter tiles of a width × height rectangle: the bottom row left to right, the
        /// right column upward, the top row right to left, then the left column downward, with the
        /// first tile repeated to close the loop. E.g. width 4 and height 3 gives 12 - 2 = 10 tiles
        /// plus 1.
        /// </summary>
        private int[] MakePath(int minX, int minY, int maxX, int maxY) {
            var root = new Int2(minX, minY);
            var width = maxX - minX;
            var height = maxY - minY;
            var path = new int[width * height - (width - 2) * (height - 2) + 1];
            var i = 0;
            for (var x = 0; x < width; ++x) path[i++] = Tile.GetIndex(new Int2(x, 0) + root);

            for (var y = 1; y < height; ++y) path[i++] = Tile.GetIndex(new Int2(width - 1, y) + root);

            for (var x = width - 2; x >= 0; --x) path[i++] = Tile.GetIndex(new Int2(x, height - 1) + root);

            for (var y = height - 2; y >= 1; --y) path[i++] = Tile.GetIndex(new Int2(0, y) + root);

            // Make it a loop
            path[i] = path[0];

            return path;
        }

        /// <summary>
        /// Returns the 8r tiles at Chebyshev distance r, walking the south row east, the east
        /// column north, the north row west and the west column south. E.g. r = 1 gives 3 + 2 + 2 +
        /// 1 = 8.
        /// </summary>
        private int[] FillTilesOnOffset(int root, int r) {
            var coords = Tile.GetCoordinates(root);
            var tiles = new int[r * 8];
            var i = 0;
            var start = -r;
            var end = r;
            for (var x = start; x <= end; ++x) tiles[i++] = Tile.GetIndex(new Int2(x, start) + coords);
            for (var y = start + 1; y <= end; ++y) tiles[i++] = Tile.GetIndex(new Int2(end, y) + coords);
            for (var x = end - 1; x >= start; --x) tiles[i++] = Tile.GetIndex(new Int2(x, end) + coords);
            for (var y = end - 1; y >= start + 1; --y) tiles[i++] = Tile.GetIndex(new Int2(start, y) + coords);

            return tiles;
        }

        /// <summary>
        /// Indices 0 to 2r inclusive, the row at y - r.
        /// </summary>
        private bool IsSouthernTile(int tileIndex, int radius) {
            var split = radius * 2;
            return !(tileIndex < 0) && !(tileIndex > split);
        }

        /// <summary>
        /// Indices 2r to 4r, the column at x + r.
        /// </summary>
        private bool IsEasternTile(int tileIndex, int radius) {
            var split = radius * 2;
            var split2 = split * 2;
            return !(tileIndex < split) && !(tileIndex > split2);
        }

        /// <summary>
        /// Indices 4r to 6r, the row at y + r.
        /// </summary>
        private bool IsNorthernTile(int tileIndex, int radius) {
            var split = radius * 2;
            var split2 = split * 2;
            var split3 = split2 + split;
            return !(tileIndex < split2) && !(tileIndex > split3);
        }

        /// <summary>
        /// Indices 6r to 8r - 1 along x - r, plus index 0, the shared south-west corner.
        /// </summary>
        private bool IsWesternTile(int tileIndex, int radius) {
            var split = radius * 2;
            var split2 = split * 2;
            var split3 = split2 + split;
            return (tileIndex >= split3 && tileIndex <= split3 + split - 1) || tileIndex == 0;
        }

        /// <summary>
        /// Indices that are multiples of 2r; e.g. r = 2 gives 0, 4, 8 and 12.
        /// </summary>
        private bool IsCornerTile(int tileIndex, int radius) {
            var radiusMod = radius * 2;

            int x = tileIndex % radiusMod;

            return x == 0;
        }
    }
}
