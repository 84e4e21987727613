/*
 * Adds three optional placement rules on top of the base connectivity check: no diagonal link
 * touching non-flat ground, no diagonal link crossing an existing link between the two tiles
 * beside it, and no link leaving a sloped tile at an angle to the slope. CanConnect applies them
 * in that order, returns false at the first failure, and otherwise defers to the base check.
 */
using UnityEngine;

namespace ProjectAutomata
{

public class AdditionalConnectivityLimitations : ConnectivityNetworkLayerModule
{
    private WorldBlock worldBlock;
    
    public bool preventNetworkPerpendicularToSlope = true;
    public bool preventDiagonalOnSlopes = true;
    public bool preventDiagonalCrossNoTiles = true;

    /// <summary>
    /// Indexed by diagonal direction value minus 4; each row gives the two cardinal steps from the
    /// first tile to the tiles flanking the diagonal.
    /// </summary>
    private static Direction[][] adjacentDiagonalTileMappingTable = new[]
    {
        new[] { Direction.South, Direction.East },
        new[] { Direction.North, Direction.West },
        new[] { Direction.West, Direction.South },
        new[] { Direction.East, Direction.North }
    };

    public override bool CanConnect(int tile1, int tile2)
    {
        // Fetched lazily because Initialize does nothing; the slope rule below also needs it for
        // non-adjacent pairs.
        if (worldBlock == null)
            worldBlock = ManagerBehaviour<World>.instance.block;
        
            if (Tile.IsAdjacent(tile1, tile2))
            {
                if (network.connectivityMode == ConnectivityMode.Diagonal &&
                    Tile.GetDirection(tile1, tile2) > (byte) Direction.West)
                {
                    //diagonal connectivity
                    if (preventDiagonalOnSlopes && (worldBlock.IsBlocked(tile1, BlockReason.NonFlat)
                        || worldBlock.IsBlocked(tile2, BlockReason.NonFlat)))
                        return false;

                    if (preventDiagonalCrossNoTiles)
                    {
                        var tiles = new[] {tile1, tile2};
                        var otherTiles = new[] {tile2, tile1};
                        //place diagonal connectivities for diagonally adjacent tiles
                        for (int i = 0; i < 2; i++)
                        {
                            var t1 = tiles[i];
                            var t2 = otherTiles[i];
                            var originalConnectivity = (Direction)Tile.GetDirection(t1, t2);

                            // Both ends are tried. For example, direction value 4 uses row 0,
                            // moving South and East from t1, and an existing link between those
                            // two tiles blocks the diagonal.
                            var mappedTiles = adjacentDiagonalTileMappingTable[(byte) originalConnectivity - 4];
                            var tileA = Tile.Move(t1, mappedTiles[0]);
                            var tileB = Tile.Move(t1, mappedTiles[1]);

                            if (layer.IsConnected(tileA, tileB))
                                return false;
                        }
                    }
                }
            }
        
        if (preventNetworkPerpendicularToSlope && tile1 != tile2 &&
            worldBlock.IsBlocked(tile1, BlockReason.Slope))
        {
            if (Tile.IsAdjacent(tile1, tile2))
            {
                var comingFrom = ConnectivityUtils.SlopeDirection(tile1);
                var direction = (Direction) Tile.GetDirection(tile1, tile2);
                // Only the slope direction and the value two places on, modulo 4, pass: slope
                // direction 1 allows directions 1 and 3.
                if (direction != comingFrom &&
                    (byte) direction != (byte) (((byte) comingFrom + 2) % 4))
                {
                    return false;
                }
            }
        }
        return base.CanConnect(tile1, tile2);
    }
    
    public override void Initialize(bool isLoadedFromSavegame)
    {
    }
}

}
