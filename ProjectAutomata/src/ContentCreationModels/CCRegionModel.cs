/*
 * Builds a region as a GameObject entity and, in LoadData, links it to a regional Building and a
 * Settlement resolved from their names. Construct must come first so that obj exists.
 */
using ProjectAutomata.ContentCreationModels;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Region))]
    public class CCRegionModel : CCGameObjectEntityModel<Region>
    {
        public string regionalBuilding;
        public string settlement;

        public override void LoadData()
        {
            obj.regionalBuilding = ContentCreationUtil.ResolveGameDataAsset<Building>(this.regionalBuilding);
            obj.settlement       = ContentCreationUtil.ResolveGameDataAsset<Settlement>(this.settlement);
        }
    }
}
