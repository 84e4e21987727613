/*
 * Builds and draws region outlines on the tile-corner grid. RegionBorderGenerator turns every side
 * that a region tile shares with a tile outside the region into a one-edge RegionBorder. It chains
 * edges that share an endpoint into longer vertex lists and records which tiles lie on the border.
 * RegionBorderRenderer then feeds one such list to a LineRenderer, turning corner indices into
 * world positions, lifting them to terrain or water height and insetting them by half the line
 * width.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [System.Serializable]
    public class RegionBorder : IEnumerable<int> {
        /// <summary>
        /// Vertex indices in path order; a linked list lets whole borders be joined at either end.
        /// </summary>
        private readonly LinkedList<int> _vertices = new LinkedList<int>();
        public RegionBorder() {}

        public RegionBorder(int from, int to) {
            _vertices.AddLast(from);
            _vertices.AddLast(to);
        }

        public RegionBorder(IEnumerable<int> vertices) {
            foreach (var vertex in vertices) {
                _vertices.AddLast(vertex);    
            }
        }

        public IEnumerable<int> vertices => _vertices;
        public int vertexCount => _vertices.Count;
        /// <summary>
        /// first and last need at least one vertex, since LinkedList.First and Last are null on an
        /// empty list.
        /// </summary>
        public int first => _vertices.First.Value;
        public int last => _vertices.Last.Value;

        /// <summary>
        /// Joins only when this border's start equals the other's end, or its end equals the
        /// other's start, and keeps the shared vertex once. Example: [B,C] merged with [A,B]
        /// becomes [A,B,C].
        /// </summary>
        public bool MergeWith(RegionBorder otherBorder) {
            if (first == otherBorder.last) {
                InsertBefore(otherBorder);
                return true;
            }
            
            if (last == otherBorder.first) {
                InsertAfter(otherBorder);
                return true;
            }

            return false;
        }
        

        public IEnumerator<int> GetEnumerator() {
            return _vertices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        private void InsertBefore(RegionBorder border) {
            // Remove duplicated vertex
            _vertices.RemoveFirst();

            // Walking the other border backwards while adding at the front keeps its own order in
            // front of this one.
            for (LinkedListNode<int> node = border._vertices.Last; node != null; node = node.Previous) {
                _vertices.AddFirst(node.Value);
            }
        }

        private void InsertAfter(RegionBorder border) {
            // Remove duplicated vertex
            _vertices.RemoveLast();

            foreach (var vertex in border._vertices) {
                _vertices.AddLast(vertex);
            }
        }
    }

    public class RegionBorderGenerator {
        
        /// <summary>
        /// Shared static working list that holds the pieces for one region at a time and is emptied
        /// at the end of GenerateBordersForRegion, so calls must not overlap.
        /// </summary>
        private static readonly IList<RegionBorder> generatedBorders = new List<RegionBorder>();
        
        /// <summary>
        /// Replaces the region's borders and border tiles with freshly generated ones.
        /// </summary>
        public static void GenerateBordersForRegion(WGRegionData region, float borderThickness) {
            region.borders.Clear();
            region.borderTiles.Clear();

            GenerateBorders(region);
                
            foreach (var border in generatedBorders) {
                region.borders.Add(border);
            }

            generatedBorders.Clear();
        }

        private static void GenerateBorders(WGRegionData region) {
            foreach (var tileInRegion in region.tiles) {
                int direction0 = Tile.dir4[0];
                int direction1 = Tile.dir4[1];
                int direction2 = Tile.dir4[2];
                int direction3 = Tile.dir4[3];
                
                Tile.GetCoordinates(tileInRegion, out int x, out int y);

                int tileIndex = TileEdge.GetIndex(x, y);

                bool isBorderTile = false;
                // Each of the four dir4 neighbours missing from the region adds one edge between
                // two corner vertices computed from the tile's TileEdge index. The from/to order
                // for each side matters, because MergeWith only links an end to a start.
                if (!region.Contains(tileInRegion + direction0)) {
                    AddBorderEdge(tileIndex + direction1, tileIndex);
                    isBorderTile = true;
                }

                if (!region.Contains(tileInRegion + direction1)) {
                    AddBorderEdge(tileIndex + direction1 + direction2 + 1, tileIndex + direction1);
                    isBorderTile = true;
                }

                if (!region.Contains(tileInRegion + direction2)) {
                    AddBorderEdge(tileIndex + direction2 + 1, tileIndex + direction2 + 1 + direction1);
                    isBorderTile = true;
                }

                if (!region.Contains(tileInRegion + direction3)) {
                    AddBorderEdge(tileIndex, tileIndex + direction2 + 1);
                    isBorderTile = true;
                }

                if (isBorderTile) {
                    region.borderTiles.Add(tileInRegion);
                }
            }
        }

        private static void AddBorderEdge(int fromVertexIndex, int toVertexIndex) {
            var border = new RegionBorder(fromVertexIndex, toVertexIndex);
            // Merging repeats until no stored border shares an endpoint, so one new edge can
            // bridge two existing chains into one; each absorbed border is removed from the list.
            while (MergeWithExistingBorders(border)) {
            }
            generatedBorders.Add(border);
        }

        private static bool MergeWithExistingBorders(RegionBorder border) {
            for (var i = 0; i < generatedBorders.Count; i++) {
                var currentBorder = generatedBorders[i];
                
                if (!border.MergeWith(currentBorder)) continue;
                
                generatedBorders.RemoveAt(i);
                return true;
            }

            return false;
        }
    }

    public class RegionBorderRenderer : MonoBehaviour {
        [SerializeField] private LineRenderer renderer = null;
        [SerializeField] private float heightOffset = 0.0f;
        
        private RegionBorder border;

        /// <summary>
        /// Positions follow the border's vertex order and are inset by half the line width; corner
        /// vertices are set to zero, so corners are not rounded.
        /// </summary>
        public void Initialize(RegionBorder border) {
            this.border = border;

            var positions = new Vector3[border.vertexCount];

            int i = 0;
            foreach (var vertex in border) {
                positions[i++] = GetVertexPosition(vertex);
            }

            positions = InsetPositions(positions, renderer.widthMultiplier / 2);
            
            renderer.numCornerVertices = 0;
            renderer.positionCount = positions.Length;
            renderer.SetPositions(positions);
        }

        public void SetColor(Color color) {
            renderer.startColor = color;
            renderer.endColor = color;
        }

        /// <summary>
        /// Only the heights are rewritten, and the inset x and z from Initialize stay. The loop
        /// relies on the border's order matching the stored positions.
        /// </summary>
        public void UpdateHeights() {
            var positions = new Vector3[renderer.positionCount];
            renderer.GetPositions(positions);

            int i = 0;
            foreach (var vertexIndex in border) {
                var position = positions[i];
                position.y = GetHeight(vertexIndex);
                positions[i] = position;
                i++;
            }
            
            renderer.SetPositions(positions);
        }
        
        private Vector3 GetVertexPosition(int vertex) {
            TileEdge.GetCoordinates(vertex, out int x, out int y);
            // Corner vertex (x, y) maps to world x - 0.5 and z y - 0.5, half a tile off the tile
            // coordinates.
            return new Vector3(x - 0.5f, GetHeight(vertex), y - 0.5f);
        }

        private float GetHeight(int edgeIndex) {
            WorldHeight height = World.Height;
            // The line never drops below the water level plus half a level height. Example: with
            // waterLevel 1 and levelHeight 2, an edge at level 0 gives 0 against 2, so the line
            // sits at 2 plus heightOffset.
            float waterHeight = World.Water.waterLevel + height.levelHeight / 2;
            return heightOffset + Mathf.Max(height.GetEdgeHeight(edgeIndex) * height.levelHeight, waterHeight);
        }

        private Vector3[] InsetPositions(Vector3[] positions, float amount) {
            Vector3[] outPositions = new Vector3[positions.Length];

            for (int i = 0; i < positions.Length; i++) {
                // The ends wrap around and skip index 0 or the last index, which fits a closed
                // outline whose first and last positions are the same point; at least two
                // positions are needed.
                Vector3 back = i > 0 ? positions[i - 1] : positions[positions.Length - 2];
                Vector3 forward = i < positions.Length - 1 ? positions[i + 1] : positions[1];
                
                Vector3 pointDirection = forward - back;
                // This is the horizontal perpendicular of the back-to-forward direction, with each
                // nonzero component snapped to plus or minus 1. A straight run therefore moves by
                // amount, and a corner moves by amount along both axes. Example: back (0,0,0) and
                // forward (2,0,0) give an offset of (0,0,-amount).
                Vector3 inwardsDirection = new Vector3(pointDirection.z, 0, -pointDirection.x);

                if (!Mathf.Approximately(inwardsDirection.x, 0)) inwardsDirection.x = Mathf.Sign(inwardsDirection.x);
                if (!Mathf.Approximately(inwardsDirection.z, 0)) inwardsDirection.z = Mathf.Sign(inwardsDirection.z);

                outPositions[i] = positions[i] + inwardsDirection * amount;
            }

            return outPositions;
        }
    }
}
