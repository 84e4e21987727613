/*
 * Marks a building's visuals as dead by setting the "_Dead" shader float to 1 on every renderer
 * under its visualization instance, and undoes this by clearing each renderer's property block.
 * Apply and Reset both collect those renderers through GetRenderers into a pooled list and return
 * the list when done, so the renderer set is looked up fresh on every call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Choose one of the modifiers and assign to BuildingVisualPollutionEffect (script which will then list this).
    /// </summary>
    [CreateAssetMenu(menuName = "Rise of Industry/Pollution/Building Pollution Color Modifier")]
    public class BuildingPollutionColorModifier : BuildingPollutionVisualModifier
    {
        /// <summary>
        /// Property ID resolved once for the class, so each Apply avoids a string lookup.
        /// </summary>
        private static readonly int dead = Shader.PropertyToID("_Dead");

        public sealed override void Apply(Building building)
        {
            var renderers = ListPool<Renderer>.Get();
            GetRenderers(building, renderers);

            foreach (var rend in renderers)
            {
                var block = new MaterialPropertyBlock();
                block.SetFloat(dead, 1f);
                rend.SetPropertyBlock(block);
            }
            ListPool<Renderer>.Return(renderers);
        }

        public sealed override void Reset(Building building)
        {
            var renderers = ListPool<Renderer>.Get();
            GetRenderers(building, renderers);

            foreach (var rend in renderers)
            {
                // Passing null removes the whole override, so any other values set through a
                // property block on these renderers are cleared as well.
                rend.SetPropertyBlock(null);
            }
            ListPool<Renderer>.Return(renderers);
        }

        private void GetRenderers(Building building, List<Renderer> list)
        {
            if (building)
            {
                var visuals = building.GetComponent<IVisuals>();
                // With no building, no IVisuals or no visualization instance the list stays empty
                // and the callers' loops do nothing.
                if (visuals != null && visuals.visualizationInstance)
                    visuals.visualizationInstance.GetComponentsInChildren(list);
            }
        }
    }
}
