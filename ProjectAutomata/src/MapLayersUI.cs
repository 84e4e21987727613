/*
 * Backs the map layers panel. It lists map overlays for toggling and exposes and flips the
 * visibility of each object label type and object icon type. Overlays are gathered when the world
 * becomes ready and wrapped, so the UI can bind to their name, visibility and toggle. Each label
 * or icon toggle reads the current state through its visible property and sets the opposite on the
 * matching manager. Reads give false when that manager instance is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using static ProjectAutomata.OverlayIcon;

namespace ProjectAutomata
{
    public class MapLayersUI : MonoBehaviour, IWorldReadyListener
    {
        /// <summary>
        /// Wraps one IMapOverlay with bindable name, visibility and toggle members.
        /// </summary>
        public class MapOverlay
        {
            public IMapOverlay overlay;

            public string name
            {
                get
                {
                    if (overlay == null) return "";
                    // When toggleButton tests true, its text is appended in parentheses, so name N
                    // with button B reads "N (B)".
                    if (overlay.toggleButton) return $"{overlay.displayName} ({overlay.toggleButton})";
                    return overlay.displayName;
                }
            }

            /// <summary>
            /// False when there is no manager or no overlay.
            /// </summary>
            public bool visible => ManagerBehaviour<MapOverlayManager>.instance?.IsOverlayVisible(overlay?.id) ?? false;

            public void Toggle()
            {
                // If this overlay is visible, the manager's HideOverlay is called, which takes no
                // id. Otherwise this overlay is shown by its id.
                if (ManagerBehaviour<MapOverlayManager>.instance?.IsOverlayVisible(overlay.id) ?? false)
                    ManagerBehaviour<MapOverlayManager>.instance?.HideOverlay();
                else
                    ManagerBehaviour<MapOverlayManager>.instance?.ShowOverlay(overlay.id);
            }
        }

        /// <summary>
        /// Added to on each world-ready call and not cleared in this class.
        /// </summary>
        public List<MapOverlay> overlays = new List<MapOverlay>();

        public bool townNamesVisible => IsLabelVisible(ObjectLabelType.REGION);

        public bool headquartersVisible => IsLabelVisible(ObjectLabelType.HEADQUARTER);

        public bool resourceNamesVisible => IsLabelVisible(ObjectLabelType.RESOURCE);

        public bool logisticsNamesVisible => IsLabelVisible(ObjectLabelType.LOGISTICS);

        public bool buildingNamesVisible => IsLabelVisible(ObjectLabelType.BUILDING);

        public bool shopNamesVisible => IsLabelVisible(ObjectLabelType.SHOP);

        public bool productionVisible => IsIconVisible(IconType.Product);

        public bool queuesVisible => IsIconVisible(IconType.VehicleQueue);

        public bool efficiencyVisible => IsIconVisible(IconType.Efficiency);

        public bool vehicleProductsVisible => IsIconVisible(IconType.VehicleProduct);

        /// <summary>
        /// Shortcut text is the string form of each manager's toggle button field.
        /// </summary>
        public string labelsShortcut => ObjectLabelManager.instance.toggleObjectLabelsButton.ToString();

        public string productVisibleShortcut => ObjectIconManager.instance.toggleProductIconsButton.ToString();

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // One wrapper is added per overlay known to the manager at that moment.
            foreach (var overlay in MapOverlayManager.instance.overlays)
                overlays.Add(new MapOverlay { overlay = overlay });
        }

        /// <summary>
        /// Flips this panel's own active state.
        /// </summary>
        public void ToggleUI()
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }

        public void ToggleReourceNames()
        {
            // Each toggle sets the opposite of the current reading. With no manager, the read is
            // false and the null-conditional call skips the set, so nothing changes.
            ObjectLabelManager.instance?.SetShowMode(ObjectLabelType.RESOURCE, !resourceNamesVisible);
        }

        public void ToggleLogisticsNames()
        {
            ObjectLabelManager.instance?.SetShowMode(ObjectLabelType.LOGISTICS, !logisticsNamesVisible);
        }

        public void ToggleBuildingNames()
        {
            ObjectLabelManager.instance?.SetShowMode(ObjectLabelType.BUILDING, !buildingNamesVisible);
        }

        public void ToggleShopNames()
        {
            ObjectLabelManager.instance?.SetShowMode(ObjectLabelType.SHOP, !shopNamesVisible);
        }

        public void ToggleTownNames()
        {
            ObjectLabelManager.instance?.SetShowMode(ObjectLabelType.REGION, !townNamesVisible);
        }

        public void ToggleHeadquarters()
        {
            ObjectLabelManager.instance?.SetShowMode(ObjectLabelType.HEADQUARTER, !headquartersVisible);
        }
        /// <summary>
        /// The icon toggles follow the same read-then-invert pattern through ObjectIconManager.
        /// </summary>
        public void ToggleProduction()
        {
            ObjectIconManager.instance?.SetIconVisibility(IconType.Product, !productionVisible);
        }

        /// <summary>
        /// Switches the vehicle queue icons.
        /// </summary>
        public void ToggleVehicles()
        {
            ObjectIconManager.instance?.SetIconVisibility(IconType.VehicleQueue, !queuesVisible);
        }

        public void ToggleVehicleProducts()
        {
            ObjectIconManager.instance?.SetIconVisibility(IconType.VehicleProduct, !vehicleProductsVisible);
        }

        public void ToggleEfficiency()
        {
            ObjectIconManager.instance?.SetIconVisibility(IconType.Efficiency, !efficiencyVisible);
        }

        /// <summary>
        /// A missing manager counts as hidden.
        /// </summary>
        private bool IsLabelVisible(ObjectLabelType objectLabel)
        {
            return ObjectLabelManager.instance?.IsVisible(objectLabel) ?? false;
        }

        private bool IsIconVisible(IconType icon)
        {
            // A missing manager counts as hidden.
            return ObjectIconManager.instance?.IsIconVisible(icon) ?? false;
        }
    }
}
