using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Control state connections and road borders connections with this build mode.
    /// </summary>
    public class PlaceStateConnectionBuildMode : BuildMode
    {
        /// <summary>
        /// Minified reference to the PlaceStateConnectionBuildMode.
        /// </summary>
        private static PlaceStateConnectionBuildMode _instance;

        /// <seealso cref="BuildRoadMode._instance"/>
        /// <inheritdoc cref="BuildRoadMode._instance"/>
        public static PlaceStateConnectionBuildMode instance
        {
            get
            {
                // Lazily looks up the scene instance on first access; stays null if no such
                // component is active in the scene.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PlaceStateConnectionBuildMode>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Every road border can have state connections.
        /// </summary>
        private ConnectivityNetwork network
        {
            get
            {
                return ConnectivityNetworks.Road;
            }
        }

        #region Debug

        [Header("Debug")]
        public int currentTile = -1;

        #endregion

        public Color errorColor;

        /// <summary>
        /// Forcefully place a tile.
        /// </summary>
        private static void PlaceTile(int tile, ConnectivityNetworkLayer layer)
        {
            // Only places a fresh tile when none exists, so toggling an existing border road keeps
            // its current entry and just reasserts tier and owner.
            if (!layer.At(tile, false))
            {
                layer.Place(tile, State.instance, 0, ConnectivityNetworkLayer.PlaceOptions.DO_NOT_UPDATE_TILE);
            }

            // Set to the highest tier.
            layer.GetModule<TierModule>().SetTier(tile, 0);

            // The tile is handed to the state regardless of who owned it, and UpdateTile runs last
            // so the visuals reflect the final tier and owner.
            layer.SetOwner(tile, State.instance);
            layer.UpdateTile(tile, true);
        }

        /// <seealso cref="BuildRoadMode.GetPlacementError"/>
        public string GetPlacementError()
        {
            return LocalizedTextTable.instance.cannotPlaceStateConnectionError;
        }

        /// <summary>
        /// Hide previews from view.
        /// </summary>
        protected void ClearPreviews()
        {
            // The colour override is reset before removing tiles so a red error tint from an
            // invalid hover does not carry over to the next preview.
            network.previewLayer.viz.ResetColorOverride();
            network.previewLayer.RemoveAllTiles();
        }

        /// <summary>
        /// Can a state connection be created at this tile?
        /// </summary>
        /// <param name="tile">Index tile on the world.</param>
        private bool CanAddStateConnectionAt(int tile)
        {
            // Only map-border tiles that are not blocked for network building qualify.
            return Tile.IsBorder(tile) && !World.instance.block.IsBlocked(tile, BlockReason.CantBuildNetwork);
        }

        /// <summary>
        /// Creates state connection at this tile.
        /// </summary>
        /// <param name="tile">Index tile on the world.</param>
        private void AddStateConnection(int tile)
        {
            // Guards direct calls; Validate normally rejects invalid tiles before Finish runs.
            if (!CanAddStateConnectionAt(tile))
            {
                Debug.LogError("Attempted to place invalid state connection");
                return;
            }

            State.instance.AddStateConnection(tile);
            PlaceTile(tile, network.realityLayer);
        }

        /// <summary>
        /// Remove state connection at the index.
        /// </summary>
        /// <param name="tile">Index tile on the world.</param>
        private void RemoveStateConnection(int tile)
        {
            // The road tile itself stays in the reality layer; only the state link is dropped and
            // the tile refreshed.
            State.instance.RemoveStateConnection(tile);
            network.realityLayer.UpdateTile(tile, true);
        }

        /// <summary>
        /// Invert the state of the tile at the index.
        /// </summary>
        /// <param name="tile">Index tile on the world.</param>
        private void ToggleStateConnection(int tile)
        {
            // Existence of a state connection decides the direction of the toggle; the out value
            // is not needed.
            if (State.instance.TryGetStateConnection(tile, out _))
            {
                RemoveStateConnection(tile);
            }
            else
            {
                AddStateConnection(tile);
            }
        }

        /// <summary>
        /// Updates preview to align with the current tile.
        /// </summary>
        private void UpdatePreviewTiles()
        {
            ClearPreviews();
            // The preview is always drawn at the mouse tile, even when invalid, so UpdatePreview
            // can tint it with the error colour.
            PlaceTile(MousePos.tileIndex, network.previewLayer);
        }

        protected override string billDescription
        {
            get
            {
                return string.Empty;
            }
        }

        public override void OnDisable()
        {
            base.OnDisable();
            ClearPreviews();
            SimpleTooltip.CloseTooltip();
        }

        /// <seealso cref="BuildingEditMode.IsBuildingRequested"/>
        protected override bool IsBuildingRequested()
        {
            return Input.GetMouseButtonDown(0);
        }

        /// <seealso cref="BuildingEditMode.Validate(out string)"/>
        protected override BuildingValidationResponse Validate(out string str)
        {
            str = GetPlacementError();
            // Validates the tile cached by UpdateInput rather than the live mouse tile, so it
            // matches what Finish will toggle.
            if (!CanAddStateConnectionAt(currentTile))
            {
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            return BuildingValidationResponse.VALID;
        }

        /// <seealso cref="BuildingEditMode.UpdatePreview(bool)"/>
        protected override void UpdatePreview(bool valid)
        {
            ConnectivityNetworkLayerVisualizations viz = network.previewLayer.viz;
            if (valid)
            {
                viz.ResetColorOverride();
            }
            else
            {
                viz.SetColorOverride(errorColor);
            }
        }

        /// <seealso cref="BuildingEditMode.UpdateTooltipMessage(double)"/>
        protected override void UpdateTooltipMessage(double buildCost)
        {
            UpdateTooltip(string.Empty);
        }

        /// <seealso cref="BuildingEditMode.GetBuildCost"/>
        protected override double GetBuildCost()
        {
            return 0;
        }

        /// <seealso cref="BuildingEditMode.Finish"/>
        protected override void Finish()
        {
            // After toggling, the preview is rebuilt so it reflects the new state at the same
            // tile.
            ToggleStateConnection(currentTile);
            UpdatePreviewTiles();
        }

        /// <seealso cref="BuildingEditMode.UpdateInput"/>
        protected override void UpdateInput()
        {
            // Update preview
            if (currentTile != MousePos.tileIndex)
            {
                // Previews are rebuilt only when the hovered tile changes; currentTile starts at
                // -1 so the first frame always rebuilds.
                UpdatePreviewTiles();
                currentTile = MousePos.tileIndex;
            }
        }

        #region NetCode support.

        /// <seealso cref="IGameActionUser.GetGameAction"/>
        protected override object GetGameAction()
        {
            return null;
        }

        #endregion
    }
}
