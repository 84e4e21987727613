/*
 * When the world becomes ready, gives a state building one invisible connection on each tile in
 * the state's connection list and keeps those tile indices for later queries. GetDistanceTo and
 * GetClosestConnectionTile measure against the nearest stored tile, and GetLookAtTargetTile cycles
 * through them in turn. Before initialization the list is empty, so distance is int.MaxValue and
 * the other two queries fall back to the building's own tile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public class StateBuilding : BuildingBehaviour, IBuildingDistanceEvaluator, IWorldReadyListener, ILookAtTargetProvider
{
	[GameDataObjectProperty(typeof(ConnectivityNetwork), null)]
	public ConnectivityNetwork connectionsNetwork;

	private readonly List<int> _connections = new List<int>();

	private int _lookAtIndex;

	/// <summary>
	/// Each distance is rounded to the nearest integer before taking the minimum; with no
	/// connections the result stays int.MaxValue.
	/// </summary>
	public int GetDistanceTo(int tile)
	{
		int dist = int.MaxValue;
		foreach (int connection in _connections)
		{
			dist = Mathf.Min(Mathf.RoundToInt(Tile.Distance(connection, tile)), dist);
		}
		return dist;
	}

	public void OnWorldBecameReady(bool isLoadedFromSavegame)
	{
		InitializeConnections();
	}

	private void InitializeConnections()
	{
		Tile.GetCoordinates(Tile.GetIndex(building.transform.position), out var originX, out var originY);
		BuildingConnectionManager connectionManager = building.connectionManager;
		// Replaces the manager's connection array with one sized to the state's connection count.
		connectionManager.connections = new Connection[State.instance.stateConnections.count];
		for (int i = 0; i < State.instance.stateConnections.count; i++)
		{
			int tile = State.instance.stateConnections[i];
			Tile.GetCoordinates(tile, out var x, out var y);
			connectionManager.connections[i] = new Connection
			{
				connectionType = ConnectionFlags.DEFAULT,
				x = x,
				y = y,
				direction = Tile.GetBorderDir(tile),
				invisible = true,
				tilesAmt = 1,
				network = connectionsNetwork.networkName,
				connectionManager = connectionManager
			};
			// The stored index is rebuilt from the coordinates just read and is shared by the
			// distance, closest-tile and look-at queries.
			_connections.Add(Tile.GetIndex(x, y));
		}
	}

	public int GetLookAtTargetTile()
	{
		if (_connections.Count == 0)
		{
			return Tile.GetIndex(base.transform.position);
		}
		int tile = _connections[_lookAtIndex];
		// Round robin: with 3 connections, successive calls return indices 0, 1, 2, 0, and so on.
		_lookAtIndex = (_lookAtIndex + 1) % _connections.Count;
		return tile;
	}

	/// <summary>
	/// The strict comparison means that on a distance tie the earlier connection in the list wins.
	/// </summary>
	public int GetClosestConnectionTile(int targetTile)
	{
		int closest = Tile.GetIndex(base.transform.position);
		int distance = int.MaxValue;
		foreach (int connection in _connections)
		{
			int dist = Mathf.RoundToInt(Tile.Distance(connection, targetTile));
			if (dist < distance)
			{
				closest = connection;
				distance = dist;
			}
		}
		return closest;
	}
}
