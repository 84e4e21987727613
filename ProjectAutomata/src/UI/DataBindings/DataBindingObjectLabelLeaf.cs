/*
 * Shows the bound value in upper case as a world label through ObjectLabelManager, and as a hover
 * tooltip while labels of that type are hidden. The label is created on the first leaf update and
 * only once after that. When a Building on the same object changes owner, this object's labels are
 * removed and rebuilt so the prefab choice that depends on the owner is made again. Awake and
 * OnEnable replace the base versions and do not call them. Start triggers the first update.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/Object Label Leaf")]
    public class DataBindingObjectLabelLeaf : DataBindingLeaf, IPointerEnterHandler, IPointerExitHandler {
        public ObjectLabelType labelType = ObjectLabelType.REGION;
        public float visibilityMaxOrthoSize = 25f;
        public GameObject labelOverridePrefab;
        public GameObject labelOverridePrefabIfNotPlayer;
        public Vector3 tooltipOffset;
        public bool alwaysVisible;

        bool tooltipOpened = false;
        /// <summary>
        /// Guards UpdateLeaf so the label is created once; it is cleared on an ownership change to
        /// force recreation.
        /// </summary>
        bool labelCreated = false;

        private string labelText {
            get {
                if(cachedObject != null) {
                    // For example, a cached value whose ToString is "Harbor" shows as "HARBOR";
                    // with nothing cached the text is "ERROR".
                    return cachedObject.ToString().ToUpper();
                }

                return "ERROR";
            }
        }

        public override void Awake() {
            var building = this.GetComponent<Building>();
            if(building != null) {
                building.onOwnerChanged += BuildingOwnershipChanged;
            }
        }

        /// <summary>
        /// Removes the existing label before clearing the flag, so the update that follows creates
        /// a replacement rather than a second label.
        /// </summary>
        private void BuildingOwnershipChanged(IActorOwned owned, IActor oldOwner, IActor newOwner) {
            ObjectLabelManager.instance.RemoveObjectLabels(gameObject);
            labelCreated = false;
            _Update();
        }

        public override void OnEnable() {
        }

        public void Start() {
            _Update();
        }

        void OnDestroy() {
            // Unsubscribes from the same Building that Awake subscribed to.
            var building = this.GetComponent<Building>();
            if(building != null) {
                building.onOwnerChanged -= BuildingOwnershipChanged;
            }
        }

        protected override void UpdateLeaf() {
            if(!labelCreated) {
                var label = labelOverridePrefab;
                // The prefab for non-players replaces the override only when a Building exists and
                // its owner is not Player.activeActor.
                if(labelOverridePrefabIfNotPlayer != null) {
                    var building = GetComponent<Building>();
                    if(building != null && building.buildingOwner != Player.activeActor)
                        label = labelOverridePrefabIfNotPlayer;
                }
                
                // The label gets a callback rather than a fixed string, so it reads labelText
                // again each time the callback is invoked.
                ObjectLabelManager.instance.CreateObjectLabel(gameObject, (o => { return labelText; }), tooltipOffset, labelType, visibilityMaxOrthoSize, alwaysVisible, label);
                labelCreated = true;
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // Always-visible labels never use the hover tooltip.
            if(alwaysVisible) return;

            if(!ObjectLabelManager.instance.IsVisible(labelType)) {
                var shop = GetComponent<Shop>();
                // The final argument tells the tooltip whether a Shop component is present.
                SimpleTooltip.OpenTooltip(labelText, transform, tooltipOffset, shop != null);
                tooltipOpened = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData) {
            if(alwaysVisible) return;

            if(tooltipOpened) {
                SimpleTooltip.CloseTooltip();
            }
        }
    }
}
