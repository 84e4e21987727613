using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{

/// <summary>
/// Tile connectivity helpers shared by network layers: placement with tiers, per-tile link bytes
/// from paths, 45 degree turn checks and junction classification.
/// </summary>
public static class ConnectivityUtils
{
    /// <summary> Returns the direction of the slope or South if invalid </summary>
    public static Direction SlopeDirection(int tile)
    {
        // The slope check runs before the validity check, so an invalid tile that reads as not
        // sloped only gets the warning and South.
        if(!World.Block.IsBlocked(tile, BlockReason.Slope))
        {
            Debug.LogWarning("No slope on " + tile);
            return Direction.South;
        }
        if(!Tile.IsValid(tile))
        {
            Debug.LogError("Invalid tile: " + tile);
            return Direction.South;
        }
        // The first matching slope flag wins; a tile with several slope bits set reports the
        // earliest in this order.
        var val = World.Block.blocked[tile];
        if((val & BlockReason.SlopeNtoS) != 0) return Direction.North;
        if((val & BlockReason.SlopeStoN) != 0) return Direction.South;
        if((val & BlockReason.SlopeWtoE) != 0) return Direction.West;
        if((val & BlockReason.SlopeEtoW) != 0) return Direction.East;
        Debug.LogWarning("Slope had no discernable direction on " + tile);
        return Direction.South;
    }

    /// <summary>Places a road and validates the placement. Returns true if the placement was successful, false otherwise. Does not open any dialogs.</summary>
    /// <param name="layer">The network layer to do the stuff on.</param>
    /// <param name="tiles">The tiles to place.</param>
    /// <param name="owner">An owner of the road. Use this if you wish to do a custom behaviour when the road gets destroyed.</param>
    /// <param name="connectivities">Can be used to change take over the placement connectivity that is automatically calculated to achieve a different connectivity.</param>
    public static bool PlacePathAndValidate(this ConnectivityNetworkLayer layer, List<int> tiles, IActor owner = null, byte[] connectivities = null)
    {
        // The validation reason is dropped here; use the overload with validationError to surface
        // it.
        if(!layer.ValidatePathPlacement(tiles, out var reason))
            return false; //path is not valid
        layer.PlacePath(tiles, owner, connectivities, ConnectivityNetworkLayer.PlaceOptions.NONE);
        return true;
    }
    
    /// <summary>Places a road and validates the placement. Returns true if the placement was successful, false otherwise. Does not open any dialogs.</summary>
    /// <param name="layer">The network layer to do the stuff on.</param>
    /// <param name="tiles">The tiles to place.</param>
    /// <param name="owner">An owner of the road. Use this if you wish to do a custom behaviour when the road gets destroyed.</param>
    /// <param name="connectivities">Can be used to change take over the placement connectivity that is automatically calculated to achieve a different connectivity.</param>
    public static bool PlacePathAndValidate(this ConnectivityNetworkLayer layer, List<int> tiles, out string validationError, IActor owner = null, byte[] connectivities = null)
    {
        if (!layer.ValidatePathPlacement(tiles, out validationError))
            return false; //path is not valid
        layer.PlacePath(tiles, owner, connectivities, ConnectivityNetworkLayer.PlaceOptions.NONE);
        return true;
    }
    
    /// <summary>Places a road with a tier specified for all tiles in the path. Can only override tier if it is better (lower) than the tier of existing road.</summary>
    /// <param name="layer">The network layer to do the stuff on.</param>
    /// <param name="tiles">The tiles to place.</param>
    /// <param name="tier">The tier to assign to all tiles.</param>
    /// <param name="replaceOnlyIfBetterTier">If true only replaces tiles that are placed by another owner or different tier that the road is supposed to get.</param>
    /// <param name="owner">An owner of the road. Use this if you wish to do a custom behaviour when the road gets destroyed.</param>
    /// <param name="connectivities">Can be used to change take over the placement connectivity that is automatically calculated to achieve a different connectivity.</param>
    public static void PlacePath(this ConnectivityNetworkLayer layer, List<int> tiles, int tier,
        bool replaceOnlyIfBetterTier = true, IActor owner = null, byte[] connectivities = null)
    {
        // Without a TierModule, tiers stays null and the byte[] overload returns before reading
        // it.
        var tierModule = layer.GetComponent<TierModule>();
        byte[] tiers = null;
        if (tierModule)
        {
            tiers = new byte[tiles.Count];
            for (int i = 0; i < tiles.Count; i++)
            {
                //calc min tier
                int tile = tiles[i];
                var finalTier = (byte)tier;
                // An existing tile is only upgraded: a tile at tier 2 asked for tier 3 stays at 2,
                // while a lower requested tier wins.
                if (tierModule && layer.At(tile, false))
                {
                    //owner different?
                    if (replaceOnlyIfBetterTier || owner != layer.GetOwner(tile)) 
                        finalTier = (byte)Mathf.Min(finalTier, tierModule.GetTier(tile));
                }

                tiers[i] = finalTier;
            }
        }
        
        PlacePath(layer, tiles, owner, connectivities, tiers);
    }

    /// <summary>Places a road with a tier specified for each individual tile.</summary>
    /// <param name="layer">The network layer to do the stuff on.</param>
    /// <param name="tiles">The tiles to place.</param>
    /// <param name="tiers">Specifies the tier that each tile takes separtaely. Order and length must be the same as <see cref="tiles"/>.</param>
    /// <param name="owner">An owner of the road. Use this if you wish to do a custom behaviour when the road gets destroyed.</param>
    /// <param name="connectivities">Can be used to change take over the placement connectivity that is automatically calculated to achieve a different connectivity.</param>
    public static void PlacePath(this ConnectivityNetworkLayer layer, List<int> tiles, IActor owner = null, byte[] connectivities = null, int[] tiers = null)
    {
        // tiers must be non-null here; the null default would throw before anything is placed.
        var tiersByte = new byte[tiers.Length];
        for (int i = 0; i < tiers.Length; i++)
        {
            tiersByte[i] = (byte) tiers[i];
        }
        PlacePath(layer, tiles, owner, connectivities, tiersByte);
    }

    /// <summary>Places a road with a tier specified for each individual tile.</summary>
    /// <param name="layer">The network layer to do the stuff on.</param>
    /// <param name="tiles">The tiles to place.</param>
    /// <param name="tiers">Specifies the tier that each tile takes separtaely. Order and length must be the same as <see cref="tiles"/>.</param>
    /// <param name="owner">An owner of the road. Use this if you wish to do a custom behaviour when the road gets destroyed.</param>
    /// <param name="connectivities">Can be used to change take over the placement connectivity that is automatically calculated to achieve a different connectivity.</param>
    public static void PlacePath(this ConnectivityNetworkLayer layer, List<int> tiles, IActor owner = null,
        byte[] connectivities = null, byte[] tiers = null)
    {
        // The path is placed before tiers are set, so SetTier always acts on tiles that now exist.
        layer.PlacePath(tiles, owner, connectivities, ConnectivityNetworkLayer.PlaceOptions.NONE);
        var tierModule = layer.GetComponent<TierModule>();
        if(!tierModule) return;
        // Tiers are indexed together with tiles, so tiers must not be longer than tiles.
        for (int i = 0; i < tiers.Length; i++)
        {
            tierModule.SetTier(tiles[i], tiers[i]);
        }
    }
    
    /// <summary>
    /// Indexed by the byte value of the incoming direction; each row lists the two directions 45
    /// degrees away from it.
    /// </summary>
    private static Direction[][] allowed45DirTurnsLookup = new[]
    {
        new[] { Direction.SouthEast, Direction.SouthWest },
        new[] { Direction.NorthEast, Direction.SouthEast },
        new[] { Direction.NorthEast, Direction.NorthWest },
        new[] { Direction.NorthWest, Direction.SouthWest },
        new[] { Direction.East, Direction.South },
        new[] { Direction.North, Direction.West },
        new[] { Direction.South, Direction.West },
        new[] { Direction.North, Direction.East },
    };
    
    /// <summary>
    /// Invalid means there is no previous direction, so any first step is accepted.
    /// </summary>
    public static bool IsTurn45DegreeOrStraight(Direction cameFrom, Direction drivingAlong)
    {
        if(cameFrom == Direction.Invalid) return true;
        if(cameFrom != drivingAlong && !allowed45DirTurnsLookup[(byte)cameFrom].Contains(drivingAlong))
            return false;

        return true;
    }
    
    /// <summary>Returns connectivity from each tile to the next and vice versa</summary>
    /// <param name="path">Path (list of tiles) of which the internal connectivity (between path elements) will be calculated.</param>
    /// <param name="connectPathEdges">If True the first tile connectivity will be added to the entry tile and the last tile connectivity will be added to the last tile. This creates a ring.</param>
    public static byte[] CalculateConnectivities(List<int> path,bool connectPathEdges = false)
    {
        var connectivity = new byte[path.Count];
        for(int i = 0; i < path.Count; i++)
        {
            // Negative tile indices are flipped in place, so the caller's list is changed.
            if(path[i] < 0) path[i] = -path[i];
            if(!Tile.IsValid(path[i])) throw new ArgumentOutOfRangeException("Invalid index");
            byte c = 0;
            // Each tile links to its neighbours in the path, so tiles that are not adjacent
            // contribute no bits.
            if(i<path.Count-1)
                c |= Tile.GetConnectivity(path[i], path[i+1]);
            if(i>0)
                c |= Tile.GetConnectivity(path[i], path[i-1]);
            if (connectPathEdges)
            {
                if(i == 0 && path.Count > 1)
                {
                    // This assignment adds an outward link on the first tile, pointing away from
                    // the second tile, so the path end stays open.
                    c = Tile.ConnectivitySetDir(c, Tile.InvertDirection(Tile.GetDirection(path[0], path[1])));
                }
                // This adds an outward link on the last tile, pointing away from the previous
                // tile.
                if(i == path.Count-1 && path.Count > 1)
                    c = Tile.ConnectivitySetDir(c, Tile.InvertDirection(Tile.GetDirection(path[i], path[i-1])));
            }

            connectivity[i] = c;
        }
        return connectivity;
    }
    
    /// <summary>Returns connectivity from each tile to the next and vice versa. Additionally returns all object indexes that have no adjacencies.</summary>
    /// <param name="path">Path (list of tiles) of which the internal connectivity (between path elements) will be calculated.</param>
    /// <param name="connectPathEdges">If True the first tile connectivity will be added to the entry tile and the last tile connectivity will be added to the last tile. This creates a ring.</param>
    /// <param name="nonAdjacentIndices">Object indexes of the path that have no adjacent node. This may occur if you are connecting path verticies and you only add every n-th point.</param>
    public static byte[] CalcConnectivites(int[] path, out int[] nonAdjacentIndices, bool connectPathEdges)
    {
        var connectivity = new byte[path.Length];
        var nonAdjacent  = new List<int>();
        for(int i = 0; i < path.Length; i++)
        {
            if(path[i] < 0) path[i] = -path[i];
            if(!Tile.IsValid(path[i])) throw new ArgumentOutOfRangeException("Invalid index");
            byte c = 0;
            if(i<path.Length-1)
            {
                c |= Tile.GetConnectivity(path[i], path[i+1]);
                // A step is reported as non-adjacent only when the tiles differ but share no link;
                // a repeated tile is not reported.
                if(c==0 && path[i] != path[i + 1]) nonAdjacent.Add(i);
            }
            if(i>0)
                c |= Tile.GetConnectivity(path[i], path[i-1]);
            if (connectPathEdges)
            {
                if(i == 0 && path.Length > 1)
                {
                    c = Tile.ConnectivitySetDir(c, Tile.InvertDirection(Tile.GetDirection(path[0], path[1])));
                }
                if(i == path.Length-1 && path.Length > 1)
                    c = Tile.ConnectivitySetDir(c, Tile.InvertDirection(Tile.GetDirection(path[i], path[i-1])));
            }
            
            connectivity[i] = c;
        }
        nonAdjacentIndices = nonAdjacent.ToArray();
        return connectivity;
    }
    
    public static int[] GetAdjacentTilesFromConnectivity(int x, int y, byte connectivity)
    {
        return GetAdjacentTilesFromConnectivity(Tile.GetIndex(x, y), connectivity);
    }
    
    /// <summary>
    /// Bits 1, 2, 4 and 8 map to Tile.dir4 entries 0 to 3; diagonal bits are ignored and the result
    /// holds only the set directions.
    /// </summary>
    public static int[] GetAdjacentTilesFromConnectivity(int index, byte connectivity)
    {
        var tiles = new int[4];
        int len = 0;
        if ((connectivity & 1) != 0)
        {
            tiles[len] = index + Tile.dir4[0];
            len++;
        }
        if ((connectivity & 2) != 0)
        {
            tiles[len] = index + Tile.dir4[1];
            len++;
        }
        if ((connectivity & 4) != 0)
        {
            tiles[len] = index + Tile.dir4[2];
            len++;
        }
        if ((connectivity & 8) != 0)
        {
            tiles[len] = index + Tile.dir4[3];
            len++;
        }
        var ret = new int[len];
        Array.Copy(tiles, ret, len);
        return ret;
    }

    /// <summary>
    /// Junctions are classified by how many directions are set; more than four is possible when
    /// diagonal bits are present.
    /// </summary>
    public static JunctionState GetJunctionState(byte r)
    {
        // The pooled list must be returned on every path, so there is a single exit after the
        // switch.
        var dirs = ListPool<Direction>.Get();
        Tile.GetDirsFromConnectivity(r, dirs);
        JunctionState tileType;
        switch (dirs.Count)
        {
            default:
                tileType = JunctionState.ILLEGAL;
                break;
            case 0:
                tileType = JunctionState.NO_CONNECTION;
                break;
            case 1:
                tileType = JunctionState.DEAD_END;
                break;
            case 2:
                // Two opposite directions form a straight; any other pair counts as a corner.
                if (Tile.InvertDirection(dirs[0]) == dirs[1])
                    tileType = JunctionState.STRAIGHT;
                else
                    tileType = JunctionState.CORNER;
                break;
            case 3:
                tileType = JunctionState.T_JUNCTION;
                break;
            case 4:
            case 5:
            case 6:
            case 7:
            case 8: //possible if object on corner
                tileType = JunctionState.CROSS;
                break;
        }
        ListPool<Direction>.Return(dirs);
        return tileType;
    }
}

}
