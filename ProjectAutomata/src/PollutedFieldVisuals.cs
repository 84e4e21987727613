/*
 * Tints a harvester field's renderers to pollutedColor while the HarvesterPollutionEffect on the
 * same object reports isPolluted. Otherwise each renderer gets back the color its shared material
 * had at Awake. It polls on a RandomAwait interval and writes to renderers only when that state
 * differs from the last one applied.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public class PollutedFieldVisuals : MonoBehaviour, ICustomUpdateble
    {
        public RandomAwait updateInterval;
        public Color pollutedColor;
        private HarvesterPollutionEffect _pollutionEffect;
        
        private bool _wasPolluted;

        private List<Renderer> _renderers = new List<Renderer>();
        private Color[] _originalColors;
        private MaterialPropertyBlock _pollutedMaterialProp;

        GameObject ICustomUpdateble.gameObject => gameObject;
        bool ICustomUpdateble.isActiveAndEnabled => isActiveAndEnabled;

        private void Awake()
        {
            _pollutionEffect = GetComponent<HarvesterPollutionEffect>();
            GetComponentsInChildren(_renderers);
            // Colors are kept in the same order as _renderers and captured once, so renderers
            // added under this object later are not handled.
            _originalColors = new Color[_renderers.Count];
            for (int i = 0; i < _renderers.Count; i++)
                _originalColors[i] = _renderers[i].sharedMaterial.color;

            _pollutedMaterialProp = new MaterialPropertyBlock();
        }

        private void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        public void CustomUpdate()
        {
            if (!updateInterval.Tick(Time.unscaledDeltaTime))
                return;
            
            // _wasPolluted starts false, so nothing is written until the effect first reports
            // polluted.
            if(_pollutionEffect.isPolluted == _wasPolluted)
                return;
 
            UpdateRenderers();
            _wasPolluted = _pollutionEffect.isPolluted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateRenderers()
        {
            for (int i = 0; i < _renderers.Count; i++)
            {
                var rend = _renderers[i];
                // Restoring sets the saved original color through the block instead of clearing
                // the block.
                var color = _pollutionEffect.isPolluted ? pollutedColor : _originalColors[i];
                _pollutedMaterialProp.SetColor("_Color", color);
                rend.SetPropertyBlock(_pollutedMaterialProp);
            }
        }
    }
}
