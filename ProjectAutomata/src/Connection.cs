using UnityEngine;
using System;
using System.Collections.Generic;
using ProjectAutomata;

namespace ProjectAutomata
{
    /// <summary>
    /// Serialized description of a building's connection: a strip of tilesAmt tiles starting at
    /// offset (x, y) from the building origin, running in direction relative to its rotation.
    /// </summary>
    [Serializable]
    public class Connection
    {
    	public int tilesAmt = 2;
    	public bool impliesConnectivities = true; // if false, no hidden connectivities will be provided to connected tiles for movement
    	public IConnectionManager connectionManager;
    	public ConnectionFlags connectionType = ConnectionFlags.DEFAULT;
    	public int x, y;
    	public Direction direction;
    	public string network;

    	// for other buildings that need to get their BP cost from connections
    	public bool preventDemolish;
    	public int tier;

    	// prevents the connection from visually appearing within the UI as a possible demolishable
    	public bool invisible;

    	public NetworkManager networkManager
    	{
    		get
    		{
    			return World.Networks.GetNetwork(network);
    		}
    	}

    	// rotation defaults to connection managers current rotation
    	public Direction GetConnectionDirection(Direction rotation = Direction.Invalid)
    	{
    		if (rotation == Direction.Invalid)
    			rotation = this.connectionManager.myDir;

    		// Adds the local direction to the rotation, modulo 4; direction 1 with rotation 3
    		// gives 0.
    		return (Direction)(((byte)this.direction + (byte)rotation) % 4);
    	}

    	public byte[] GetConnectivities(Direction rotation = Direction.Invalid)
    	{
    		if (rotation == Direction.Invalid)
    			rotation = this.connectionManager.myDir;

    		// One connectivity byte for each tile of the strip; tilesAmt of 0 returns an empty
    		// array.
    		var connectivities = new byte[tilesAmt];

    		if (connectivities.Length == 0)
    		{
    			return connectivities;
    		}

    		Direction conDir = this.GetConnectionDirection(rotation);

    		int connectionStart = 0;

    		if (this.impliesConnectivities)
    		{
    			// The first tile opens both ways, back toward the building and onward, or only
    			// backward when it is the sole tile.
    			connectionStart = 1;

    			if (connectivities.Length == 1)
    			{
    				connectivities[0] = Tile.GetConnectivityFromDirs(new[] { Tile.InvertDirection(conDir) });
    			}
    			else
    			{
    				connectivities[0] = Tile.GetConnectivityFromDirs(new[] { Tile.InvertDirection(conDir), conDir });
    			}
    		}

    		for (int i = connectionStart; i < connectivities.Length; i++)
    		{
    			// The last tile opens only backward, so the strip is a dead end at its far end;
    			// inner tiles open only forward.
    			if (i == connectivities.Length - 1)
    			{
    				connectivities[i] = Tile.GetConnectivityFromDirs(new[] { Tile.InvertDirection(conDir) });
    			}
    			else
    			{
    				connectivities[i] = Tile.GetConnectivityFromDirs(new[] { conDir });
    			}
    		}

    		return connectivities;
    	}

    	public List<int> GetConnectionTiles(int x = -1, int y = -1, Direction rotation = Direction.Invalid, List<int> lst = null)
    	{
    		// Appends to the caller's list when one is given, otherwise takes one from the pool.
    		ListPool<int>.GetIfNull(ref lst);

    		ValidateXYDir(ref x, ref y, ref rotation);


    		int begin = this.GetConnectionTile(x, y, rotation);
    		Direction dir = this.GetConnectionDirection(rotation);

    		int cur = begin;
    		for (int i = 0; i < this.tilesAmt; i++)
    		{
    			lst.Add(cur);

    			cur = Tile.Move(cur, dir);
    		}

    		return lst;
    	}

    	/// <summary>
    	/// Gets the connection's beginning tile
    	/// </summary>
    	/// <param name="x">Associated origin tile x of building</param>
    	/// <param name="y">Associated origin tile y of building</param>
    	/// <param name="rotation">Rotation to evaluate. Default is connectionManager's current rotation</param>
    	public int GetConnectionTile(int x = -1, int y = -1, Direction rotation = Direction.Invalid)
    	{
    		ValidateXYDir(ref x, ref y, ref rotation);

    		var translation = Tile.GetPosition(x, y);
    		var rot = Tile.GetRotation((byte)rotation);

    		// The offset is rotated with the building; this.y steps along its forward axis and
    		// this.x along its right axis.
    		return Tile.GetIndex((translation + (rot * Vector3.forward).normalized * this.y + (rot * Vector3.right).normalized * this.x));
    	}

    	private void ValidateXYDir(ref int x, ref int y, ref Direction dir)
    	{
    		// Off-map or default coordinates (-1, -1) and an Invalid rotation fall back to the
    		// owning connection manager's values.
    		if(!Tile.IsValid(x, y))
    		{
    			x = this.connectionManager.myX;
    			y = this.connectionManager.myY;
    		}

    		if(dir == Direction.Invalid)
    			dir = this.connectionManager.myDir;
    	}
    }
}
