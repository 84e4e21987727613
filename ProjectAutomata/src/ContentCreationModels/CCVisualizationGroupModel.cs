/*
 * Fills a VisualizationGroup object. The target is resolved as any game data object and the
 * category as a VariationCategory. Themes are found through ResolveAssets rather than game data,
 * and visualizations are found as GameObject game data. Each list is built fresh by ToList.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public class CCVisualizationGroupModel : CCSingleSOModel<VisualizationGroup>
    {
        public bool fallback;
        public string target;
        public string category;

        public string[] themes;
        public string[] visualizations;

        public override void LoadData()
        {
            obj.fallback = fallback;
            obj.target = ContentCreationUtil.ResolveGameDataAsset<UnityEngine.Object>(target);
            obj.category = ContentCreationUtil.ResolveGameDataAsset<VariationCategory>(category);
            obj.themes = ContentCreationUtil.ResolveAssets<Theme>(themes).ToList();
            obj.visualizations = ContentCreationUtil.ResolveGameDataAssets<GameObject>(visualizations).ToList();
        }
    }

}
