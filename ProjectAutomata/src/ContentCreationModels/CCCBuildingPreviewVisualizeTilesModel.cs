/*
 * Configures the tile preview cubes of a BuildingPreviewVisualizeTiles. The tag, cube scale and
 * cube offset are copied as given. The material is looked up by name with ResolveAsset rather than
 * among game data assets.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingPreviewVisualizeTiles))]
    public class CCCBuildingPreviewVisualizeTilesModel : ContentCreationComponentModel<BuildingPreviewVisualizeTiles>
    {
        public string targetTag;
        public string material;
        public Vector3 cubeScale;
        public Vector3 cubeOffset;

        protected override void _LoadData(BuildingPreviewVisualizeTiles component)
        {
            component.targetTag = targetTag;
            component.material = ContentCreationUtil.ResolveAsset<Material>(material);
            component.cubeScale = cubeScale;
            component.cubeOffset = cubeOffset;
        }
    }
}
