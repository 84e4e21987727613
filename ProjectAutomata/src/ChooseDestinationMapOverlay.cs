/*
 * Highlights an origin building and an optional set of target buildings on the map by moving their
 * GameObjects onto the "TransportVisualisation" layer. It also switches on an overlay camera,
 * hides the transport visualization and swaps in its own post-process profile. Hide undoes the
 * layer changes, the camera and the profile override. Show always calls Hide first when already
 * shown, so one highlight never stacks on another. Awake must run before Show because it caches
 * the two layer indices, and OnDestroy hides before clearing the static instance.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata {
    public class ChooseDestinationMapOverlay : MonoBehaviour {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and
        /// after it is destroyed.
        /// </summary>
        public static ChooseDestinationMapOverlay instance;
        public PostProcessProfile postProcessProfile;
        public Camera overlayCamera;

        /// <summary>
        /// Holds a copy of the targets that Show colored, so Hide resets exactly those buildings
        /// even if the caller later changes its own list.
        /// </summary>
        private readonly List<Building> _targetBuildings = new List<Building>();

        private int _colorLayer;
        private int _defaultLayer;
        private Building _origin;
        /// <summary>
        /// Makes Hide a no-op when nothing is shown, so OnDestroy and repeated Hide calls do not
        /// reset layers or the post-process override.
        /// </summary>
        private bool _isShown;

        public void Show(Building origin, List<Building> targetBuildings = null) {
            // Returns the previous origin and targets to the default layer before the new ones are
            // stored and colored.
            if (_isShown) {
                Hide();
            }
            _targetBuildings.Clear();
            if (targetBuildings != null) {
                _targetBuildings.AddRange(targetBuildings);
            }

            _origin = origin;
            
            if (TransportVisualizationManager.instance != null) {
                TransportVisualizationManager.instance.HideTransport();
            }

            if (overlayCamera != null) {
                overlayCamera.gameObject.SetActive(true);
            }

            // Hide passes null to the same call to end the override.
            CameraManager.instance.OverridePostprocessing(postProcessProfile);
            
            // Origin is dereferenced here without a check, so Show requires a non-null origin.
            Utils.SetLayer(origin.gameObject, _colorLayer);

            if (targetBuildings != null) {
                foreach (Building b in targetBuildings) {
                    Utils.SetLayer(b.gameObject, _colorLayer);
                }
            }

            _isShown = true;
        }


        public void Hide() {
            if (!_isShown) {
                return;
            }

            if (overlayCamera != null) {
                overlayCamera.gameObject.SetActive(false);
            }

            // Buildings go back to "Default", not to the layer they had before Show.
            if (_origin != null && _origin.gameObject != null) {
                Utils.SetLayer(_origin.gameObject, _defaultLayer);
                foreach (Building b in _targetBuildings) {
                    if (b != null) {
                        Utils.SetLayer(b.gameObject, _defaultLayer);
                    }
                }
            }

            _targetBuildings.Clear();
            _origin = null;
            
            CameraManager.instance.OverridePostprocessing(null);
            _isShown = false;
        }

        private void Awake() {
            // LayerMask.NameToLayer returns -1 when no layer has that name.
            _colorLayer = LayerMask.NameToLayer("TransportVisualisation");
            _defaultLayer = LayerMask.NameToLayer("Default");
            instance = this;
        }

        private void OnDestroy() {
            Hide();
            instance = null;
        }

    }
}
