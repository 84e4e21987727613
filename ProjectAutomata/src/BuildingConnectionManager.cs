/*
 * Describes a building's network connection points and turns them into grid tile indices for a
 * given placement. Awake gives each configured connection a back-reference. Tile queries fall back
 * to the building's own tile and facing through ValidateXYDir when given invalid coordinates or
 * direction. GetConnectionIndices lazily walks each connection's run of tiles, and
 * CalculateConnectivityTiles merges those runs into one list without duplicates. Road parking and
 * leaving paths are offset sideways by the lane side and cached, and editor helpers create the
 * path objects and draw connection gizmos.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class BuildingConnectionManager : BuildingBehaviour, IConnectionManager
	{
		/// <summary>
		/// The building's grid column, taken from the tile under its transform position.
		/// </summary>
		public int myX
		{
			get
			{
				Tile.GetCoordinates(Tile.GetIndex(base.transform.position), out int x, out int _);
				return x;
			}
		}

		public int myY
		{
			get
			{
				Tile.GetCoordinates(Tile.GetIndex(base.transform.position), out int _, out int y);
				return y;
			}
		}

		/// <summary>
		/// Facing derived from the transform rotation.
		/// </summary>
		public Direction myDir => (Direction)Tile.GetDirection(base.transform.rotation);

		public void Awake()
		{
			foreach (Connection connection in connections)
			{
				// Gives each connection a reference back to this manager.
				connection.connectionManager = this;
			}
		}

		public IEnumerable<Connection> FindConnectionsForNetwork(string networkname, int tier = -1, bool inputs = true, bool outputs = true)
		{
			// The inputs and outputs arguments choose which connection kinds match; a connection
			// passes when its type shares a flag with this mask.
			ConnectionFlags searchMask = ConnectionFlags.NONE;
			if (inputs)
			{
				searchMask |= ConnectionFlags.INPUT;
			}
			if (outputs)
			{
				searchMask |= ConnectionFlags.OUTPUT;
			}
			int index = 0;
			while (index < connections.Length)
			{
				Connection connection = connections[index];
				// A tier of -1 accepts every tier. This is an iterator, so the filtering runs only
				// as the caller enumerates.
				if (connection.network == networkname && (tier == -1 || tier == connection.tier) && (connection.connectionType & searchMask) != 0)
				{
					yield return connection;
				}
				index++;
			}
		}

		public IEnumerable<BuildingNetworkConnections> GetConnectionIndices(int x = -1, int y = -1, Direction rotation = Direction.Invalid, bool includeInvisibleTiles = true, bool onlyAdditional = false)
		{
			// Invalid coordinates or an Invalid direction fall back to the building's own
			// placement.
			ValidateXYDir(ref x, ref y, ref rotation);
			Tile.GetPosition(x, y);
			Tile.GetRotation((byte)rotation);
			int index = 0;
			while (index < connections.Length)
			{
				Connection connection = connections[index];
				if (includeInvisibleTiles || !connection.invisible)
				{
					List<int> connectionTiles = new List<int>(0);
					HashSet<int> hashSet = new HashSet<int>();
					// The first tile comes from the connection for this placement and is left out
					// when onlyAdditional is set.
					int connectionTile = connection.GetConnectionTile(x, y, rotation);
					int tileX = 0;
					int tileY = 0;
					Tile.GetCoordinates(connectionTile, out tileX, out tileY);
					if (!onlyAdditional && !connectionTiles.Contains(connectionTile))
					{
						connectionTiles.Add(connectionTile);
					}
					int direction = (byte)connection.GetConnectionDirection(rotation);
					// Steps tilesAmt - 1 further tiles along the connection direction. With
					// tilesAmt 3 the result is the first tile plus two more, or only those two
					// when onlyAdditional is set.
					for (int i = 1; i < connection.tilesAmt; i++)
					{
						int nextTile = Tile.Move(tileX, tileY, direction);
						Tile.GetCoordinates(nextTile, out tileX, out tileY);
						if (!hashSet.Contains(nextTile))
						{
							connectionTiles.Add(nextTile);
							hashSet.Add(nextTile);
						}
					}
					// Each included connection yields its own entry with its own tile list, even
					// when several connections share a network.
					yield return new BuildingNetworkConnections
					{
						network = connection.network,
						preventDemolish = connection.preventDemolish,
						tiles = connectionTiles
					};
				}
				index++;
			}
		}

		public List<int> CalculateConnectivityTiles(int x = -1, int y = -1, Direction rotation = Direction.Invalid, bool onlyAdditional = false, string connectivity = null, bool includeInvisible = false, List<int> lst = null)
		{
			ValidateXYDir(ref x, ref y, ref rotation);
			// When lst is null, a pooled list is taken and handed to the caller; a list that is
			// passed in is appended to.
			ListPool<int>.GetIfNull(ref lst);
			HashSet<int> hashSet = HashSetPool<int>.Get();
			// Existing entries are seeded into the set, so no tile already in lst is added again.
			for (int i = 0; i < lst.Count; i++)
			{
				hashSet.Add(lst[i]);
			}
			// A null connectivity takes tiles from every network; otherwise only from the named
			// one.
			foreach (BuildingNetworkConnections buildingNetworkConnections in GetConnectionIndices(x, y, rotation, includeInvisible, onlyAdditional).ToArray())
			{
				if (connectivity == null || connectivity == buildingNetworkConnections.network)
				{
					for (int j = 0; j < buildingNetworkConnections.tiles.Count; j++)
					{
						int item = buildingNetworkConnections.tiles[j];
						if (!hashSet.Contains(item))
						{
							lst.Add(item);
							hashSet.Add(item);
						}
					}
				}
			}
			// Only the set goes back to the pool; lst stays with the caller.
			HashSetPool<int>.Return(hashSet);
			return lst;
		}

		public ReadOnlyList<Vector3> GetAdditionalPath(string network, AdditionalPathType pathType)
		{
			// Only the road network has extra paths, with the name compared ignoring case; other
			// networks get a default list.
			if (!string.Equals(ConnectivityNetworks.Road.networkName, network, System.StringComparison.OrdinalIgnoreCase))
			{
				return default(ReadOnlyList<Vector3>);
			}
			Transform[] pathTransforms = ((pathType != AdditionalPathType.PARKING) ? leavingPath : parkingPath);
			List<Vector3> cachedPath = ((pathType != AdditionalPathType.PARKING) ? _cachedLeavingPath : _cachedParkingPath);
			// The cache is rebuilt only when its length differs from the transform count;
			// otherwise the points computed earlier are reused.
			if (cachedPath.Count != pathTransforms.Length)
			{
				cachedPath.Clear();
				for (int i = 0; i < pathTransforms.Length; i++)
				{
					// Right-hand traffic puts leaving points at +0.25 and parking points at -0.25
					// along each transform's local x axis; left-hand traffic swaps the signs.
					int side = ((ManagerBehaviour<GameParametersManager>.instance.world.lane == DriveLaneSide.RIGHT_HANDED) ? ((pathType == AdditionalPathType.LEAVING) ? 1 : (-1)) : ((pathType == AdditionalPathType.LEAVING) ? (-1) : 1));
					cachedPath.Add(pathTransforms[i].TransformPoint(new Vector3(0.25f * (float)side, 0f, 0f)));
				}
			}
			return new ReadOnlyList<Vector3>(cachedPath);
		}

		public int GetAnyNodeInNetwork(string networkName)
		{
			foreach (Connection item in FindConnectionsForNetwork(networkName))
			{
				// Returns the tile of the first matching connection, or -1 when there is none.
				return item.GetConnectionTile();
			}
			return -1;
		}

		private void ValidateXYDir(ref int x, ref int y, ref Direction dir)
		{
			if (!Tile.IsValid(x, y))
			{
				Tile.GetCoordinates(Tile.GetIndex(base.transform.position), out x, out y);
			}
			if (dir == Direction.Invalid)
			{
				dir = (Direction)Tile.GetDirection(base.transform.rotation);
			}
		}

		[ContextMenu("Initialize Additiona Paths")]
		public void InitializeAdditionaPaths()
		{
			foreach (Connection connection in connections)
			{
				if ((connection.connectionType & ConnectionFlags.INPUT) != 0)
				{
					InitializeAdditionalConnection(connection, ConnectionFlags.INPUT);
				}
				if ((connection.connectionType & ConnectionFlags.OUTPUT) != 0)
				{
					InitializeAdditionalConnection(connection, ConnectionFlags.OUTPUT);
				}
			}
		}

		private void InitializeAdditionalConnection(Connection connection, ConnectionFlags type)
		{
			// The path object sits one tile beyond the connection in its direction and faces back
			// toward the building.
			int x = connection.x + Tile.dir4I[(int)(byte)connection.direction].x;
			int y = connection.y + Tile.dir4I[(int)(byte)connection.direction].y;
			GameObject pathObject = new GameObject((type != ConnectionFlags.INPUT) ? "LeavingPath" : "ParkingPath");
			pathObject.transform.SetParent(base.transform, false);
			pathObject.transform.localPosition = new Vector3(x, 0f, y);
			pathObject.transform.rotation = Tile.GetRotation(Tile.InvertDirection(connection.direction));
			if (type == ConnectionFlags.INPUT)
			{
				// Each call replaces the whole array with one transform, so with several input
				// connections the last one decides; output connections do the same for
				// leavingPath.
				parkingPath = new Transform[1]
				{
					pathObject.transform
				};
			}
			else
			{
				leavingPath = new Transform[1]
				{
					pathObject.transform
				};
			}
		}

		public void OnDrawGizmosSelected()
		{
			Quaternion rotation = base.transform.rotation;
			byte direction = Tile.GetDirection(base.transform.rotation);
			foreach (Connection connection in connections)
			{
				// Adds the connection's direction to the building's facing and wraps at 4.
				Quaternion connectionRotation = Tile.GetRotation((Direction)(((byte)connection.direction + direction) % 4));
				Vector3 connectionPosition = base.transform.position;
				// Offsets the start by connection.y along the building's forward axis and by
				// connection.x along its right axis.
				connectionPosition += (rotation * Vector3.forward).normalized * connection.y;
				connectionPosition += (rotation * Vector3.right).normalized * connection.x;
				Vector3 forward = (connectionRotation * Vector3.forward).normalized;
				for (int j = 0; j < connection.tilesAmt; j++)
				{
					Vector3 tilePosition = connectionPosition + forward * j;
					GizmosEx.Arrow(tilePosition + Vector3.up * 0.5f, forward, 0.25f, 20f);
					Gizmos.DrawCube(tilePosition, new Vector3(1f, 0.1f, 1f));
				}
			}
		}
		private List<Vector3> _cachedParkingPath = new List<Vector3>();

		private List<Vector3> _cachedLeavingPath = new List<Vector3>();

		public bool oneWayConnections;

		public Connection[] connections;

		public Transform[] parkingPath;

		public Transform[] leavingPath;
	}
}
