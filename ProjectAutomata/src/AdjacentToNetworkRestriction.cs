/*
 * Allows a building only where one whole side of its footprint sits next to the named connectivity
 * network. It walks the ring of tiles around the rotated footprint, without corners, as four runs
 * of tiles, and tests only the runs whose length equals the prefab's unrotated width.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
[CreateAssetMenu(
    fileName = "Adjacent To Network",
    menuName = "Rise of Industry/Restrictions/Adjacent To Network"
)]
public class AdjacentToNetworkRestriction : BuildingPlacementRestriction
{
    [FormerlySerializedAs("_networkName")]
    [NonLocalizedField]
    public string networkName;

    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner,
        PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier) {
        ConnectivityNetwork network = ConnectivityNetworkManager.instance.GetNetwork(networkName);
        // For a 3x2 prefab facing North, fromWidth is 2 and toWidth is 3, so sides 0 and 2 hold 3
        // tiles, sides 1 and 3 hold 2, and only the 3-tile sides are tested.
        int fromWidth = rotation is Direction.North or Direction.South ? prefab.topology.height : prefab.topology.width;
        int toWidth = rotation is Direction.North or Direction.South ? prefab.topology.width : prefab.topology.height;
        int buildingWidth = prefab.topology.width;

        List<int> pathAround = ListPool<int>.Get();
        prefab.topology.GetPathAroundBuilding(tile, rotation, pathAround, PathHelper.MakePathOptions.DO_NOT_INCLUDE_CORNERS);
        int indexOffset = 0;
        for (int i = 0; i < 4; i++) {
            int width = i is 0 or 2 ? toWidth : fromWidth;
            // A square footprint matches on all four sides, so any one fully covered side passes.
            if (buildingWidth == width) {
                int j = width;
                // Counts j down from width while each tile of this run, taken in path order, is on
                // the network; the first gap stops it early.
                for (; j > 0 && network.At(pathAround[indexOffset + width - j]); j--) {
                    // nothing! just finding the length of the width of the path around the building that is covered by this network
                }

                // j reaches zero only when every tile of the run is covered. The pooled list goes
                // back to the pool before either return.
                if (j == 0 && width > 0) {
                    ListPool<int>.Return(pathAround);
                    return BuildingValidationResponse.VALID;
                }
            }

            // The offset grows for every side, tested or not, so the next run starts at the right
            // index.
            indexOffset += width;
        }

        ListPool<int>.Return(pathAround);
        return BuildingValidationResponse.CANNOT_PLACE;
    }
}
}
