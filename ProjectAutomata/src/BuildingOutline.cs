/*
 * Drives the selection outline for a building and the buildings created in its context, plus the
 * tile highlights under them. Outlines share a highlightCount on each HighlightedObject: showing
 * adds a weight of 2, hiding subtracts it, and the component stays enabled while the count is
 * above zero, so other users of the counter are not overridden. OnCreated collects the building's
 * own outlines, OnBuildingCreatedInContext adds context buildings, and their demolition removes
 * them. ToggleHighlight switches both kinds, and tile highlights show only while outlines do.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingOutline : MonoBehaviour, IBuildingCreatedCallbackReceiver
    {
        /// <summary>
        /// Current state; ToggleHighlight compares against it so the weight is applied once per
        /// change and counts stay balanced.
        /// </summary>
        private bool _showingHighlight;
        private bool _showingTilesHighlight;
        private const int _highlightWeight = 2;

        private List<HighlightedObject> _highlightedObjects = new List<HighlightedObject>();
        private List<TileHighlight> _tileHighlights = new List<TileHighlight>();

        private void LoadTileHighlight(GameObject go)
        {
            // Gathers every TileHighlight on go and its children, skipping ones already tracked.
            var tileHighlights = go.GetComponentsInChildren<TileHighlight>();
            foreach (var tileHighlight in tileHighlights)
            {
                if (!this._tileHighlights.Contains(tileHighlight))
                {
                    this._tileHighlights.Add(tileHighlight);
                }
            }

            // Loops over the whole list, not only the new entries; the handler is removed before
            // it is added so each highlight holds it once.
            foreach (var tileHighlight in this._tileHighlights)
            {
                tileHighlight.initialized -= OnTileHighlightInitialized;
                tileHighlight.initialized += OnTileHighlightInitialized;
                tileHighlight.ChangeVisibility(_showingTilesHighlight);
            }

            // Sort so the tileHighlight with the highest value is first.
            this._tileHighlights.Sort((TileHighlight th1, TileHighlight th2) => { return th2.highlightValue.CompareTo(th1.highlightValue); });
        }

        /// <summary>
        /// Raised by a TileHighlight once initialised: destroyed entries, which compare equal to
        /// null in Unity, are dropped, then the object is scanned again. RemoveAt(i--) steps back
        /// so the entry sliding into slot i is not skipped.
        /// </summary>
        private void OnTileHighlightInitialized(GameObject tileHighlightGameObject)
        {
            for (var i = 0; i < this._tileHighlights.Count; i++)
            {
                if (this._tileHighlights[i] == null)
                {
                    this._tileHighlights.RemoveAt(i--);
                }
            }

            LoadTileHighlight(tileHighlightGameObject);
        }

        public void OnBuildingCreatedInContext(Building building)
        {
            // A context building's outline joins the list; if outlines are currently shown the
            // weight is applied now so it matches the rest.
            var highlightedObject = building.GetComponent<HighlightedObject>();
            this._highlightedObjects.Add(highlightedObject);

            if (_showingHighlight)
            {
                highlightedObject.highlightCount += _highlightWeight;
                highlightedObject.enabled = highlightedObject.highlightCount > 0;
            }
            var buildingModuleOutline = building.GetComponent<BuildingModuleOutline>();
            if (buildingModuleOutline != null)
            {
                buildingModuleOutline.Init(this);
            }

            // Demolition takes this building's outline and tile highlights out of the lists.
            building.onDemolish += ContextBuildingDemolished;

            LoadTileHighlight(building.gameObject);
        }

        /// <summary>
        /// ForceUpdate after each change applies the new value at once; the colour setters below do
        /// the same.
        /// </summary>
        public void SetObjectHighlightStrength(int value)
        {
            foreach (HighlightedObject hobject in this._highlightedObjects)
            {
                hobject.highlightStrenght = value;
                hobject.ForceUpdate();
            }
        }

        public void SetObjectHighlightColor(Color color)
        {
            foreach (HighlightedObject hobject in this._highlightedObjects)
            {
                hobject.highlightColor = color;
                hobject.ForceUpdate();
            }
        }

        public void SetObjectHighlightColorToDefault()
        {
            foreach (HighlightedObject hobject in this._highlightedObjects)
            {
                hobject.SetHighlightColorToDefault();
                hobject.ForceUpdate();
            }
        }

        public void ToggleHighlight(bool show, bool showTiles = false)
        {
            // Nothing changes when both flags already match.
            if (this._showingHighlight == show && this._showingTilesHighlight == showTiles)
            {
                return;
            }

            // Tiles are never left visible without outlines, so hiding outlines hides tiles too.
            if (!show)
            {
                showTiles = false;
            }

            if (this._showingHighlight != show)
            {
                this._showingHighlight = show;

                foreach (var hobject in this._highlightedObjects)
                {
                    // Destroyed objects are skipped; the weight moves only when show actually
                    // changes, so repeated calls do not pile up counts.
                    if (hobject)
                    {
                        if (show)
                        {
                            hobject.highlightCount += _highlightWeight;
                        }
                        else
                        {
                            hobject.highlightCount -= _highlightWeight;
                        }

                        hobject.enabled = hobject.highlightCount > 0;
                    }
                }
            }

            if (this._showingTilesHighlight != showTiles)
            {
                this._showingTilesHighlight = showTiles;

                foreach (var tileHighlight in this._tileHighlights)
                {
                    if (tileHighlight)
                    {
                        tileHighlight.ChangeVisibility(showTiles);
                    }
                }
            }
        }

        private void ContextBuildingDemolished(Building building, IActor demolisher, IActor owner)
        {
            var highlightedObject = building.GetComponent<HighlightedObject>();

            if (highlightedObject)
            {
                this._highlightedObjects.Remove(highlightedObject);
            }

            var tileHighlights = building.gameObject.GetComponentsInChildren<TileHighlight>();
            foreach (var tileHighlight in tileHighlights)
            {
                this._tileHighlights.Remove(tileHighlight);
            }
        }

        /// <summary>
        /// Collects this building's own outlines and tile highlights and starts with both flags
        /// off; counts are not touched here.
        /// </summary>
        public void OnCreated(Building building)
        {
            this._highlightedObjects.AddRange(GetComponentsInChildren<HighlightedObject>());
            this._showingHighlight = false;
            this._showingTilesHighlight = false;

            LoadTileHighlight(this.gameObject);
        }
    }
}
