/*
 * Describes the tiles a building covers as offsets from its anchor tile, each optionally tagged,
 * and turns them into world tile indices for a given anchor and rotation. Offsets and connection
 * positions pass through RotateTile, a quarter-turn about the anchor, before the anchor
 * coordinates are added. On that base it derives bounding extents, the ring of tiles around the
 * building, connection tiles filtered by network and visibility, and a box collider over the
 * footprint. Overloads without tile and rotation read them from the owning building. Editor
 * context-menu helpers build or shift the offset grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class BuildingTopology : BuildingBehaviour
    {
        /// <summary>
        /// Offsets are in unrotated local tile coordinates; FormerlySerializedAs keeps data saved
        /// under the old field name.
        /// </summary>
        [FormerlySerializedAs("_affectedTiles")]
        [SerializeField]
        public BuildingTopologyEntry[] affectedTiles;

        [UnityEngine.Header("Config Utility")]
        [SerializeField] private int _initWidth = 0;
        [SerializeField] private int _initHeight = 0;

        public int affectedTileCount => affectedTiles.Length;

        /// <summary>
        /// Cache for width and height; -1 means not computed yet.
        /// </summary>
        private int _width = -1;
        private int _height = -1;

        const float COLLIDER_HEIGHT = 0.2f;
        private static readonly Vector3 COLLIDER_SCALE = Vector3.one;

        public int width
        {
            get
            {
                // Computed on first read from the unrotated offsets: x from -1 to 2 gives width 4.
                // The cache is not reset when InitWithSize, InitFromRect or Move change the
                // offsets.
                if(_width <= 0)
                {
                    int minX = int.MaxValue;
                    int maxX = int.MinValue;

                    foreach (var item in affectedTiles)
                    {
                        minX = Mathf.Min(minX, item.offset.x);
                        maxX = Mathf.Max(maxX, item.offset.x);
                    }

                    _width = (maxX - minX) + 1;
                }

                return _width;
            }
        }

        public int height
        {
            get
            {
                // Same as width but along offset.y, which InitializeCollider maps to the z axis.
                if (_height <= 0)
                {
                    int minZ = int.MaxValue;
                    int maxZ = int.MinValue;

                    foreach (var item in affectedTiles)
                    {
                        minZ = Mathf.Min(minZ, item.offset.y);
                        maxZ = Mathf.Max(maxZ, item.offset.y);
                    }

                    _height = (maxZ - minZ) + 1;
                }

                return _height;
            }
        }

        /// <summary>
        /// Counts tiles rather than width * height, so an L-shaped footprint has less area than its
        /// bounding box.
        /// </summary>
        public int area
        {
            get { return affectedTiles.Length; }
        }

        /// <summary>
        /// Set by InitializeCollider to the collider centre, or to NaN components when no collider
        /// is used.
        /// </summary>
        public Vector3 localSpaceCenter { get; private set; }

        public override bool removeOnPreview
        {
            get;
        }

        public bool useCollider = true;

        /// <summary>
        /// Quarter-turns an offset about the origin: North leaves it, South negates both axes, East
        /// maps (x, y) to (y, -x) and West to (-y, x). So (1, 0) becomes (0, -1) facing East and
        /// (0, 1) facing West; any other value throws.
        /// </summary>
        public static void RotateTile(Direction rotation, ref int x, ref int y)
        {
            switch (rotation)
            {
                case Direction.South:
                    x = -x;
                    y = -y;
                    break;
                case Direction.East:
                    int tmp = x;
                    x = y;
                    y = -tmp;
                    break;
                case Direction.West:
                    int tmp1 = x;
                    x = -y;
                    y = tmp1;
                    break;
                case Direction.North:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rotation));
            }
        }

        /// <summary>
        /// Rotates a tile index's absolute coordinates about the origin, not about a building
        /// anchor.
        /// </summary>
        public static void RotateTile(Direction rotation, ref int tile)
        {
            int x, y;
            Tile.GetCoordinates(tile, out x, out y);
            RotateTile(rotation, ref x, ref y);
            tile = Tile.GetIndex(x, y);
        }

        public void InitializeCollider()
        {
#pragma warning disable 162
            // The box spans the offsets' bounding rectangle: x 0..2 and z 0..1 give size (3, 0.2,
            // 2) centred at (1, 0.1, 0.5), and with height 0.2 the centre y of 0.1 puts the box
            // bottom at y 0.
            if (useCollider)
            {
                int minX = int.MaxValue;
                int maxX = int.MinValue;
                int minZ = int.MaxValue;
                int maxZ = int.MinValue;

                foreach (var item in affectedTiles)
                {
                    minX = Mathf.Min(minX, item.offset.x);
                    maxX = Mathf.Max(maxX, item.offset.x);
                    minZ = Mathf.Min(minZ, item.offset.y);
                    maxZ = Mathf.Max(maxZ, item.offset.y);
                }

                // We calculate the center from the min/max. The offsets are considered to be tile corners at maximum.
                float x = (minX + maxX) * 0.5f;
                float z = (minZ + maxZ) * 0.5f;

                // The +1 considers the tiles as having a full width (not just the corner).
                int width = (maxX - minX) + 1;
                int height = (maxZ - minZ) + 1;

                var collider = Utils.GetOrAddComponent<BoxCollider>(this.gameObject);
                collider.size = new Vector3(width, COLLIDER_HEIGHT, height);
                collider.size = Vector3.Scale(collider.size, COLLIDER_SCALE);
                var center = new Vector3(x, 0, z);
                center.y = 0.1f;
                collider.center = center;

                this.localSpaceCenter = collider.center;
            }
#pragma warning restore 162
            else
            {
                // Without useCollider any existing collider is destroyed and localSpaceCenter is
                // marked NaN.
                var collider = gameObject.GetComponent<Collider>();
                if (collider)
                {
                    Destroy(collider);
                }

                this.localSpaceCenter = new Vector3(float.NaN, float.NaN, float.NaN);
            }
        }

        /// <summary>
        /// Appends one index per entry to the caller's collection without clearing it first.
        /// </summary>
        public void GetAffectedTiles(int tile, Direction rotation, ICollection<int> affectedTiles)
        {
            for (int i = 0; i < this.affectedTiles.Length; i++)
            {
                var entry = this.affectedTiles[i];

                var tileEntry = entry.GetIndex(tile, rotation);

                affectedTiles.Add(tileEntry);
            }
        }

        /// <summary>
        /// Uses the building's current anchor and rotation, the same tiles BuildingManager claims
        /// and releases.
        /// </summary>
        public void GetAffectedTiles(ICollection<int> affectedTiles)
        {
            this.GetAffectedTiles(this.building.tile, this.building.rotation, affectedTiles);
        }

        /// <summary>
        /// The validator ignores its argument and keeps entries whose tags are null or empty.
        /// </summary>
        public void GetAffectedTilesWithNoTag(int tile, Direction rotation, ICollection<int> affectedTiles)
        {
            this.GetAffectedTilesWithValidation(tile, rotation, affectedTiles, this.WithNoTagValidator, string.Empty);
        }

        /// <summary>
        /// WithTag and WithoutTag split entries by HasTag, which ignores case; an entry with no
        /// tags falls in the without set.
        /// </summary>
        public void GetAffectedTilesWithTag(int tile, Direction rotation, string tag, ICollection<int> affectedTiles)
        {
            this.GetAffectedTilesWithValidation(tile, rotation, affectedTiles, this.WithTagValidator, tag);
        }

        public void GetAffectedTilesWithoutTag(int tile, Direction rotation, string tag, ICollection<int> affectedTiles)
        {
            this.GetAffectedTilesWithValidation(tile, rotation, affectedTiles, this.WithoutTagValidator, tag);
        }

        /// <summary>
        /// Bounds in absolute tile coordinates after rotation; with no entries the fields stay at
        /// int.MaxValue and int.MinValue.
        /// </summary>
        public void GetExtents(int tile, Direction rotation, out BuildingExtents extents)
        {
            extents.minX = int.MaxValue;
            extents.maxX = int.MinValue;
            extents.minY = int.MaxValue;
            extents.maxY = int.MinValue;

            foreach (BuildingTopologyEntry entry in this.affectedTiles)
            {
                int x, y;
                Tile.GetCoordinates(entry.GetIndex(tile, rotation), out x, out y);

                extents.minX = Mathf.Min(extents.minX, x);
                extents.maxX = Mathf.Max(extents.maxX, x);
                extents.minY = Mathf.Min(extents.minY, y);
                extents.maxY = Mathf.Max(extents.maxY, y);
            }
        }

        public void GetExtents(out BuildingExtents extents)
        {
            var building = this.building;
            GetExtents(building.tile, building.rotation, out extents);
        }

        /// <summary>
        /// Pads the extents by one tile on each side: x 5..6, y 2..3 give a ring over x 4..7, y
        /// 1..4, built by PathHelper.MakePath with the given options.
        /// </summary>
        public void GetPathAroundBuilding(int tile, Direction rotation, ICollection<int> path, PathHelper.MakePathOptions options = PathHelper.MakePathOptions.INCLUDE_CORNERS)
        {
            BuildingExtents extents;
            GetExtents(tile, rotation, out extents);

            PathHelper.MakePath(extents.minX - 1, extents.minY - 1, extents.maxX + 1, extents.maxY + 1, path, options);
        }

        public void GetPathAroundBuilding(ICollection<int> path, PathHelper.MakePathOptions options = PathHelper.MakePathOptions.INCLUDE_CORNERS)
        {
            var building = this.building;
            GetPathAroundBuilding(building.tile, building.rotation, path, options);
        }

        /// <summary>
        /// Appends one tile per connection passing ValidateConnection; nothing is added when the
        /// building has no connection manager.
        /// </summary>
        public void GetConnectionTiles(ICollection<int> connectionTiles, int tile, Direction rotation, string network = null, bool includeInvisible = false)
        {
            if (connectionTiles == null)
            {
                throw new ArgumentNullException(nameof(connectionTiles));
            }

            var connectionManager = this.building.connectionManager;
            if (!connectionManager) { return; }

            int localX, localY;
            Tile.GetCoordinates(tile, out localX, out localY);

            foreach (var connection in connectionManager.connections)
            {
                if (!ValidateConnection(connection, network, includeInvisible))
                {
                    continue;
                }

                int connectionTile = GetConnectionTile(localX, localY, rotation, connection);
                connectionTiles.Add(connectionTile);
            }
        }

        public void GetConnectionTiles(ICollection<int> connectionTiles, string network = null, bool includeInvisible = false)
        {
            // Unlike the other overloads, anchor and rotation come from the transform rather than
            // the building's tile and rotation.
            int tile = Tile.GetIndex(transform.position);
            Direction rotation = (Direction) Tile.GetDirection(transform.rotation);
            GetConnectionTiles(connectionTiles, tile, rotation, network, includeInvisible);
        }

        /// <summary>
        /// Returns the first matching connection's tile, or -1 when none matches or there is no
        /// connection manager. A null or empty network throws ArgumentNullException; the overload
        /// below handles that case instead.
        /// </summary>
        public int GetAnyConnectionTile(int tile, Direction rotation, string network, bool includeInvisible = false)
        {
            if (string.IsNullOrEmpty(network))
            {
                throw new ArgumentNullException(nameof(network));
            }

            var connectionManager = this.building.connectionManager;
            if (!connectionManager)
            {
                return -1;
            }

            foreach (var connection in connectionManager.connections)
            {
                if (!ValidateConnection(connection, network, includeInvisible))
                {
                    continue;
                }

                int x, y;
                Tile.GetCoordinates(tile, out x, out y);
                return GetConnectionTile(x, y, rotation, connection);
            }

            return -1;
        }

        public int GetAnyConnectionTile(string network = null, bool includeInvisible = false)
        {
            var building = this.building;
            // Without a network every connection qualifies, so this collects them all and takes
            // the first.
            if (string.IsNullOrEmpty(network))
            {
                var tiles = new List<int>();
                GetConnectionTiles(tiles, building.tile, building.rotation, network, includeInvisible);
                return tiles.Count > 0 ? tiles[0] : -1;
            }
            return GetAnyConnectionTile(building.tile, building.rotation, network, includeInvisible);
        }

        public int GetRoadConnection()
        {
            return GetAnyConnectionTile("Road");
        }

        /// <summary>
        /// Subtracts the direction's step times (tilesAmt - 1) from the stored position, then
        /// rotates and adds the anchor. If dirX for the direction is 1, a connection at x 3 with
        /// tilesAmt 3 becomes x 1 before rotating.
        /// </summary>
        public int GetConnectionTile(int x, int y, Direction rotation, Connection connection)
        {
            int tileX = connection.x - Tile.dirX[(int)connection.direction] * (connection.tilesAmt - 1);
            int tileY = connection.y - Tile.dirY[(int)connection.direction] * (connection.tilesAmt - 1);

            RotateTile(rotation, ref tileX, ref tileY);

            tileX += x;
            tileY += y;

            return Tile.GetIndex(tileX, tileY);
        }

        public int GetConnectionTile(int tile, Direction rotation, Connection connection)
        {
            int x, y;
            Tile.GetCoordinates(tile, out x, out y);
            return this.GetConnectionTile(x, y, rotation, connection);
        }

        /// <summary>
        /// Fills every offset in an inclusive rectangle, x outer and y inner: (0, 1, 0, 0) gives
        /// (0,0) and (1,0). If a min exceeds its max the array ends up empty. ToArray copies the
        /// pooled list before it is returned.
        /// </summary>
        public void InitFromRect(int xMinOffset, int xMaxOffset, int yMinOffset, int yMaxOffset)
        {
            List<BuildingTopologyEntry> tmpData = ListPool<BuildingTopologyEntry>.Get();

            for (int x = xMinOffset; x <= xMaxOffset; x++)
            {
                for (int y = yMinOffset; y <= yMaxOffset; y++)
                {
                    tmpData.Add(new BuildingTopologyEntry() { offset = new Vector2Int(x, y) });
                }
            }

            this.affectedTiles = tmpData.ToArray();

            ListPool<BuildingTopologyEntry>.Return(tmpData);
        }

        /// <summary>
        /// Row-major grid starting at offset (0, 0): 2 by 2 stores (0,0), (1,0), (0,1), (1,1) at
        /// index y * width + x, with tags left null.
        /// </summary>
        public void InitWithSize(int width, int height)
        {
            affectedTiles = new BuildingTopologyEntry[width * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    affectedTiles[y * width + x] = new BuildingTopologyEntry(){offset = new Vector2Int(x, y)};
                }
            }
        }

        /// <summary>
        /// Shared filter loop; validatorArg reaches the validator unchanged.
        /// </summary>
        private void GetAffectedTilesWithValidation<T>(int tile, Direction rotation, ICollection<int> affectedTiles, Func<BuildingTopologyEntry, T, bool> validator, T validatorArg)
        {
            foreach(var entry in this.affectedTiles)
            {
                if (!validator.Invoke(entry, validatorArg)) { continue; }
                int tileEntry = entry.GetIndex(tile, rotation);
                affectedTiles.Add(tileEntry);
            }
        }

        bool WithNoTagValidator(BuildingTopologyEntry affectedTile, string tileTag)
        {
            return affectedTile.tags == null || affectedTile.tags.Length == 0;
        }
        bool WithTagValidator(BuildingTopologyEntry affectedTile, string tileTag)
        {
            return affectedTile.HasTag(tileTag);
        }
        bool WithoutTagValidator(BuildingTopologyEntry affectedTile, string tileTag)
        {
            return !affectedTile.HasTag(tileTag);
        }

        /// <summary>
        /// Invisible connections pass only with includeInvisible; a null or empty network accepts
        /// any network, otherwise the names must be equal.
        /// </summary>
        private bool ValidateConnection(Connection connection, string network, bool includeInvisible)
        {
            return (includeInvisible || !connection.invisible) &&
                   (string.IsNullOrEmpty(network) || network == connection.network);
        }

        /// <summary>
        /// Draws a cube per offset through the transform, so gizmos follow the object's position
        /// and rotation rather than RotateTile.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;
            foreach (var entry in affectedTiles)
            {
                Gizmos.DrawCube(transform.TransformPoint(new Vector3(entry.offset.x, 0, entry.offset.y)), new Vector3(0.75f,COLLIDER_HEIGHT,0.75f));
            }
        }


        #region editor

        /// <summary>
        /// Replaces affectedTiles with a grid of the configured size, then sets both size fields
        /// back to 0.
        /// </summary>
        [ContextMenu("Initialize")]
        private void Initialize()
        {
            this.InitWithSize(this._initWidth, this._initHeight);
            this._initWidth = this._initHeight = 0;
        }

        [ContextMenu("Move Right")]
        private void IncrementX()
        {
            this.Move(1, 0);
        }

        [ContextMenu("Move Left")]
        private void DecrementX()
        {
            this.Move(-1, 0);
        }

        [ContextMenu("Move Up")]
        private void IncrementZ()
        {
            this.Move(0, 1);
        }

        [ContextMenu("Move Down")]
        private void DecrementZ()
        {
            this.Move(0, -1);
        }

        /// <summary>
        /// Each entry is a struct copy, so it has to be written back into the array for the shift
        /// to stick.
        /// </summary>
        private void Move(int dx, int dz)
        {
            for (int i = 0; i < this.affectedTiles.Length; i++)
            {
                var tile = this.affectedTiles[i];
                tile.offset += new Vector2Int(dx, dz);
                this.affectedTiles[i] = tile;
            }
        }
        #endregion
    }

    [System.Serializable]
    public struct BuildingTopologyEntry
    {
        public Vector2Int offset;
        public string[] tags;

        public int GetIndex(int tile, Direction rotation)
        {
            int x, y;
            Tile.GetCoordinates(tile, out x, out y);
            return GetIndex(x, y, rotation);
        }

        /// <summary>
        /// Rotates this offset and adds the anchor: offset (1, 0) at anchor (10, 5) facing East
        /// lands on (10, 4).
        /// </summary>
        public int GetIndex(int x, int y, Direction rotation)
        {
            int tileX = this.offset.x;
            int tileY = this.offset.y;

            BuildingTopology.RotateTile(rotation, ref tileX, ref tileY);

            tileX += x;
            tileY += y;

            return Tile.GetIndex(tileX, tileY);
        }

        /// <summary>
        /// Null tags count as no tags; names are compared with invariant culture, ignoring case.
        /// </summary>
        public bool HasTag(string tag)
        {
            if (this.tags == null)
            {
                return false;
            }

            foreach (var tileTag in this.tags)
            {
                if (string.Compare(tag, tileTag, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
