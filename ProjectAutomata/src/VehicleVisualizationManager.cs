/*
 * Owns a vehicle's visual model and reapplies material overrides to it. When the vehicle is
 * created, it instantiates a prefab chosen by the theme and caches that prefab's mesh renderer and
 * material. Awake collects the override components on the same object, sorts them and subscribes
 * to their change events. In each main-thread update, if anything is dirty and the vehicle or its
 * product is visible, the overrides fill a shared context in sorted order. The result is then
 * applied to the vehicle and product renderers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class VehicleVisualizationManager : VehicleBehaviour, IVehicleMainThreadUpdate, IVisuals, IVehicleCreatedCallbackReceiver
    {
        public GameObject visualizationInstance
        {
            get { return _visualization; }
            set { _visualization = value; }
        }

        /// <summary>
        /// Passed by ref through each override in turn, so a later override sees, and can replace,
        /// what an earlier one set. A null material means the cached default is kept.
        /// </summary>
        public struct VehicleVisualizationContext
        {
            public Material vehicleMaterial;
            public Material productMaterial;
            public MaterialPropertyBlock vehiclePropertyBlock;
            public MaterialPropertyBlock productPropertyBlock;

            public Material defaultVehicleMaterial;
            public Material defaultProductMaterial;
            public bool hasProduct;
        }
        
        private List<VehicleFadingOverrideVisualsBase> _visuals = new List<VehicleFadingOverrideVisualsBase>();
        private List<IVisualizationChangedListener> _visualsChangedListeners = new List<IVisualizationChangedListener>();

        /// <summary>
        /// Static, so every vehicle reuses the same two blocks. Each update clears them before the
        /// overrides fill them, so one vehicle's values are not carried into the next.
        /// </summary>
        private static MaterialPropertyBlock _vehiclePropertyBlockCache;
        private static MaterialPropertyBlock _productPropertyBlockCache;

        private VehicleProductVisualization _productVisualization;

        protected Renderer _vehicleRenderer;
        protected Renderer _productRendererCache;
        protected Material _productMaterialCache;
        protected Material _vehicleMaterialCache;
        
        [SerializeField] private GameObject _visualization = default;
        
        /// <summary>
        /// Starts true so that the first update, with the vehicle visible, applies the visuals.
        /// </summary>
        private bool _isDirty = true;

        public void OnCreated(Vehicle vehicle)
        {
            InitializeVisuals();
        }

        protected void Awake()
        {
            if (_vehiclePropertyBlockCache == null)
            {
                _vehiclePropertyBlockCache = new MaterialPropertyBlock();
            }

            if (_productPropertyBlockCache == null)
            {
                _productPropertyBlockCache = new MaterialPropertyBlock();
            }
            
            _productVisualization = GetComponent<VehicleProductVisualization>();
            if (_productVisualization)
            {
                _productVisualization.onVisualizationUpdate += ProductVisualizationUpdateInternal;
            }
            
            GetComponents<IVisualizationChangedListener>(_visualsChangedListeners);
            GetComponents(_visuals);
            // The overrides' own comparison sets the order in which ApplyVisualizations runs on
            // them.
            _visuals.Sort();
            foreach (var v in _visuals)
            {
                v.OnVehicleRendererInitialized(_vehicleRenderer);
                v.onVisualsChange += MarkDirty;
            }
        }

        protected void OnDestroy()
        {
            if (_productVisualization)
            {
                _productVisualization.onVisualizationUpdate -= ProductVisualizationUpdateInternal;
            }
            
            foreach (var v in _visuals)
            {
                v.onVisualsChange -= MarkDirty;
            }
        }

        private void OnEnable()
        {
            MarkDirty();
        }

        private void ProductVisualizationUpdateInternal(GameObject obj)
        {
            // obj is null when the product goes away. Both caches then become null, and
            // UpdateVisuals leaves the product alone.
            _productRendererCache = obj ? obj.GetComponentInChildren<Renderer>() : null;
            _productMaterialCache = _productRendererCache ? _productRendererCache.sharedMaterial : null;

            if (_productRendererCache)
            {
                OnProductRendererInitialized(_productRendererCache);
            }
            
            MarkDirty();
        }
        
        public void MainThreadUpdate()
        {
            foreach (var v in _visuals)
            {
                // Polls each override as well as listening to its events. Any override reporting
                // dirty forces a refresh.
                if (v.AreVisualDirty())
                {
                    _isDirty = true;
                    break;
                }
            }
            
            // While nothing is visible the flag stays set, so the refresh happens once the vehicle
            // or its product comes into view.
            if (_isDirty && ShouldUpdateVisuals())
            {
                _vehiclePropertyBlockCache.Clear();
                _productPropertyBlockCache.Clear();
                UpdateVisuals();
                _isDirty = false;
            }
        }
        
        public Renderer GetVehicleRenderer()
        {
            return _vehicleRenderer;
        }
        
        private bool ShouldUpdateVisuals()
        {
            // Needs _vehicleRenderer to be set, which InitializeVisuals does.
            return _vehicleRenderer.isVisible || _productRendererCache && _productRendererCache.isVisible;
        }

        private void InitializeVisuals()
        {
            // Asks the theme for a variation keyed on the vehicle's id. If there is no provider or
            // prefab, the serialized _visualization is kept.
            var prefab = ManagerBehaviour<ThemeManager>.instance.theme.GetVisualizationProvider(vehicle.prefab)?.GetVariation(vehicle.id);
            if (prefab)
            {
                if (_visualization)
                {
                    Destroy(_visualization);
                }

                _visualization = Instantiate(prefab, transform, false);
            }

            // Uses the first MeshRenderer in the visualization. Its shared material is the default
            // restored whenever no override supplies one.
            _vehicleRenderer = _visualization.GetComponentInChildren<MeshRenderer>();
            _vehicleMaterialCache = _vehicleRenderer.sharedMaterial;
            foreach (var v in _visualsChangedListeners)
            {
                v.OnVisualizationChanged(_visualization);
            }
        }
        
        private void UpdateVisuals()
        {
            // hasProduct uses Unity's bool conversion, which is true only while a product renderer
            // exists and has not been destroyed.
            VehicleVisualizationContext context = new VehicleVisualizationContext
            {
               hasProduct = _productRendererCache,
               productMaterial = null,
               productPropertyBlock = _productPropertyBlockCache,
               defaultProductMaterial = _productMaterialCache,
               
               vehicleMaterial = null,
               vehiclePropertyBlock = _vehiclePropertyBlockCache,
               defaultVehicleMaterial = _vehicleMaterialCache
            };

            foreach (var v in _visuals)
            {
                v.ApplyVisualizations(ref context);
            }
            
            // Falls back to the cached default, so when an override stops supplying a material the
            // original material returns.
            _vehicleRenderer.sharedMaterial = context.vehicleMaterial ? context.vehicleMaterial : _vehicleMaterialCache;
            // An empty block is passed as null so the renderer drops its previous block instead of
            // keeping old values.
            _vehicleRenderer.SetPropertyBlock(context.vehiclePropertyBlock.isEmpty ? null : context.vehiclePropertyBlock);

            if (_productRendererCache)
            {
                _productRendererCache.sharedMaterial = context.productMaterial ? context.productMaterial : _productMaterialCache;
                _productRendererCache.SetPropertyBlock(context.productPropertyBlock.isEmpty ? null : context.productPropertyBlock);
            }
        }

        public void MarkDirty()
        {
            _isDirty = true;
        }
        
        protected void OnProductRendererInitialized(Renderer renderer)
        {
            foreach (var v in _visuals)
            {
                v.OnProductRendererInitialized(renderer);
            }
        }
    }
}
