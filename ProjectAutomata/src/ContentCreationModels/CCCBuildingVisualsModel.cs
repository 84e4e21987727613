/*
 * Points a BuildingVisuals component at its visualization by resolving the prefab name among game
 * data assets as a GameObject.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingVisuals))]
    public class CCCBuildingVisualsModel : ContentCreationComponentModel<BuildingVisuals>
    {
        public string visualsPrefab;
        protected override void _LoadData(BuildingVisuals component)
        {
            component.visualization = ContentCreationUtil.ResolveGameDataAsset<UnityEngine.GameObject>(visualsPrefab);
        }
    }
}
