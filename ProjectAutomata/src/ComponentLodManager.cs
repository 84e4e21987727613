/*
 * Shows or hides every registered IComponentLod depending on whether defaultCullGroup is visible
 * according to CullManager. Every lod is rechecked only on frames when the locked camera's
 * normalized zoom differs from the previous frame. A lod is also checked once as it registers, so
 * it starts in the right state without waiting for a zoom change.
 */
using System.Collections.Generic;
using ProjectAutomata;

namespace ProjectAutomata {
    public class ComponentLodManager : ManagerBehaviour<ComponentLodManager> {
        public CullGroupDefinition defaultCullGroup;

        private List<IComponentLod> _lods = new List<IComponentLod>();
        private float lastZoom;

        private void Update() {
            float zoom = GetZoom();
            
            // Exact float comparison, so any zoom change, however small, triggers a full pass over
            // all registered lods.
            if (zoom != lastZoom) {
                foreach (IComponentLod lod in _lods) {
                    UpdateVisibility(lod);
                }
                
                lastZoom = zoom;
            }
        }

        private void UpdateVisibility(IComponentLod lod) {
            // Visibility depends only on the shared defaultCullGroup, so every registered lod gets
            // the same answer.
            bool visible = CullManager.instance.IsVisible(defaultCullGroup);
            
            // SetVisibility is called only when the state actually flips.
            if (lod.visible && !visible) {
                lod.SetVisibility(false);
            } else if (!lod.visible && visible) {
                lod.SetVisibility(true);
            }
        }

        private float GetZoom() {
            LockedCameraMode mode = CameraManager.instance.activeMode as LockedCameraMode;
            
            // When the active camera mode is not a LockedCameraMode, zoom is treated as 0.
            if (!mode) {
                return 0;
            }
            
            return mode.normalizedZoom;
        }

        public void Register(IComponentLod componentLod) {
            _lods.Add(componentLod);
            UpdateVisibility(componentLod);
        }
        
        public void UnRegister(IComponentLod componentLod) {
            _lods.Remove(componentLod);
        }
    }
}
