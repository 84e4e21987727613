/*
 * While active, turns mouse input into a rectangular tile selection and draws a small marker mesh
 * on tiles. Pressing the left button records the start tile; while the button is held, the end
 * tile follows the cursor, and the rectangle is rebuilt into selectedTiles and drawn instanced.
 * With the button up, only the hovered tile is drawn. Start, end and the selection keep their last
 * values after release.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class MapAreaSelector : MonoBehaviour {
        /// <summary>
        /// The maximum instance count that Graphics.DrawMeshInstanced accepts per call with a
        /// matrix list.
        /// </summary>
        private const int UNITY_RENDERING_LIMIT = 1023;
        private bool _isActive;
        private int? _startTile;
        private int? _endTile;
        private int? _prevStartTile;
        private int? _prevEndTile;
        private readonly List<int> _selectedTiles = new List<int>();
        /// <summary>
        /// Uniform scale of each marker mesh.
        /// </summary>
        private float _scale = 0.1f;

        [HideInInspector]
        public bool areaChangedOnLastUpdate;

        private MaterialPropertyBlock _propertyBlock;

        [Space(10)]
        public Mesh selectionMesh;
        public Material selectionMaterial;

        public bool isActive => _isActive;
        public int? startTile => _startTile;
        public int? endTile => _endTile;

        public List<int> selectedTiles => _selectedTiles;

        private void Awake() {
            _propertyBlock = new MaterialPropertyBlock();
        }

        public void SetActive(bool value) {
            _isActive = value;
        }

        private void Update() {
            areaChangedOnLastUpdate = false;

            if (!_isActive) {
                return;
            }

            if (Input.GetMouseButtonDown(0)) {
                _startTile = GetCurrentTile();
                // The press frame only records the start; drawing begins on the next held frame.
                return;
            } else if (Input.GetMouseButton(0)) {
                // Covers a button that was already held when the selector was activated.
                if (!_startTile.HasValue) {
                    _startTile = GetCurrentTile();
                }

                int newEndTile = GetCurrentTile();
                if (newEndTile != _endTile) {
                    _endTile = newEndTile;
                    areaChangedOnLastUpdate = true;
                }

                _selectedTiles.Clear();
                Tile.GetAllTilesRect(_startTile.Value, _endTile.Value, _selectedTiles, null);

                RenderSelectionArea();
            } else {
                RenderPreviewMesh();
            }
        }

        private void RenderSelectionArea() {
            if (_selectedTiles == null || _selectedTiles.Count == 0) {
                return;
            }

            var tempMatrices = ListPool<Matrix4x4>.Get();

            for (int i = 0; i < _selectedTiles.Count; i++) {
                Vector3 position = Tile.GetPosition(_selectedTiles[i]);
                position.y = GetWorldspaceHeightAt(_selectedTiles[i]);

                tempMatrices.Add(Matrix4x4.TRS(position, Quaternion.identity, Vector3.one * _scale));
                // E.g. 2500 tiles are drawn in batches of 1023, 1023 and 454.
                if (tempMatrices.Count >= UNITY_RENDERING_LIMIT) {
                    FlushSelectionRenderBuffer(tempMatrices, _propertyBlock);
                }
            }

            FlushSelectionRenderBuffer(tempMatrices, _propertyBlock);
            ListPool<Matrix4x4>.Return(tempMatrices);
        }

        private float GetWorldspaceHeightAt(int tileIndex) {
            // The tile height scaled by levelHeight gives the world-space y.
            return World.Height.GetHeightTile(tileIndex) * World.Height.levelHeight;
        }

        private void FlushSelectionRenderBuffer(List<Matrix4x4> matrices, MaterialPropertyBlock propertyBlock) {
            // Clears the list so the caller can keep filling it for the next batch.
            Graphics.DrawMeshInstanced(selectionMesh, 0, selectionMaterial, matrices, propertyBlock);
            matrices.Clear();
        }

        private void RenderPreviewMesh() {
            int tileIndex = GetCurrentTile();

            Vector3 position = Tile.GetPosition(tileIndex);
            position.y = GetWorldspaceHeightAt(tileIndex);

            Graphics.DrawMesh(selectionMesh, Matrix4x4.TRS(position, Quaternion.identity, Vector3.one * _scale), selectionMaterial, gameObject.layer);
        }

        private int GetCurrentTile() {
            Vector2Int tilePos = Vector2Int.zero;
            // Clamping keeps the tile one step inside the map edge; with World.Size 256, x and y
            // lie in 1..254.
            tilePos.x = Mathf.Clamp(MousePos.tileX, 1, World.Size - 2);
            tilePos.y = Mathf.Clamp(MousePos.tileY, 1, World.Size - 2);

            return Tile.GetIndex(tilePos);
        }
    }
}
