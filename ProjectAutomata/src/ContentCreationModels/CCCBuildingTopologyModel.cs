/*
 * Sets a BuildingTopology's affected tiles, either from an explicit entry list or from a rectangle
 * of four offsets.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingTopology))]
    [CCMValidationSupressMissingFields("affectedTiles")]
    public class CCCBuildingTopologyModel : ContentCreationComponentModel<BuildingTopology>
    {
        public int xMinOffset;
        public int xMaxOffset;
        public int yMinOffset;
        public int yMaxOffset;

        BuildingTopologyEntry[] toplogyOverride;

        protected override void _LoadData(BuildingTopology component)
        {
            // A null override and a zero-length override are both treated as absent, and
            // InitFromRect then builds the tiles from the four offsets. Any other override array
            // is assigned as it is.
            if (toplogyOverride == null || toplogyOverride.Length == 0)
                component.InitFromRect(xMinOffset, xMaxOffset, yMinOffset, yMaxOffset);
            else
                component.affectedTiles = toplogyOverride;
        }
    }
}
