using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Static helpers for the square tile grid of World.Size. Indices are row-major, index = x +
    /// y * World.Size; a tile is one unit wide and centred on (x, 0, y) in world space. Direction
    /// values index the tables: South (0,-1), East (1,0), North (0,1), West (-1,0), then SouthEast,
    /// NorthWest, SouthWest and NorthEast. Bit i of a connectivity byte is direction i.
    /// </summary>
    public static class Tile {
        /// <summary>
        /// Index offsets of the four cardinal neighbours; World.PrepareWorld sets them for the
        /// current size.
        /// </summary>
        public static int[] dir4;

        /// <summary>
        /// Index offsets of all eight neighbours in Direction order; set by World.PrepareWorld.
        /// </summary>
        public static int[] dir8;

        public static int[] dir8CW;
        public static int[] dir8CCW;

        public static readonly Int2[] dir4I = {
            new Int2(0, -1), new Int2(1, 0), new Int2(0, 1), new Int2(-1, 0)
        };

        public static readonly Int2[] dir8I = {
            new Int2(0, -1), new Int2(1, 0), new Int2(0, 1), new Int2(-1, 0),
            new Int2(1, -1), new Int2(-1, 1), new Int2(-1, -1), new Int2(1, 1)
        };

        public static readonly int[] dirX = { 0, 1, 0, -1, 1, -1, -1, 1 };
        public static readonly int[] dirY = { -1, 0, 1, 0, -1, 1, -1, 1 };

        public static readonly Direction[] directions = {
            Direction.South, Direction.East, Direction.North, Direction.West,
            Direction.SouthEast, Direction.NorthWest, Direction.SouthWest, Direction.NorthEast
        };

        public static readonly Color[] DirectionDebugColors = {
            Color.red, Color.green, Color.blue, Color.yellow,
            Color.magenta, Color.cyan, Color.white, Color.black
        };

        /// <summary>
        /// The cardinal offsets for a grid of the given size, in Direction order.
        /// </summary>
        public static int[] GetDirections4(int size) {
            return new[] { -size, +1, +size, -1 };
        }

        #region Index and coordinates

        /// <summary>
        /// A coordinate off the map (a footprint at the map's edge) answers -1, an index that no
        /// tile has, rather than a tile of the next or previous row.
        /// </summary>
        public static int GetIndex(int x, int y) {
            return IsValid(x, y) ? x + y * World.Size : -1;
        }

        public static int GetIndex(int x, int y, int size) {
            return x + y * size;
        }

        public static int GetIndex(Int2 coordinates) {
            return GetIndex(coordinates.x, coordinates.y);
        }

        public static int GetIndex(Vector2Int coordinates) {
            return GetIndex(coordinates.x, coordinates.y);
        }

        /// <summary>
        /// Tiles are centred on whole coordinates, so the position is rounded: x 3.6 is tile 4.
        /// </summary>
        public static int GetIndex(Vector3 position) {
            return GetIndex(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));
        }

        public static int GetIndex(Vector3 position, int size) {
            return GetIndex(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z), size);
        }

        public static void GetCoordinates(int index, out int x, out int y) {
            x = index % World.Size;
            y = index / World.Size;
        }

        public static void GetCoordinates(int index, int size, out int x, out int y) {
            x = index % size;
            y = index / size;
        }

        public static Int2 GetCoordinates(int index) {
            return new Int2(index % World.Size, index / World.Size);
        }

        public static Int2 GetCoordinates(Vector3 position) {
            return new Int2(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));
        }

        public static Vector2Int GetCoordinatesVector(int index) {
            return new Vector2Int(index % World.Size, index / World.Size);
        }

        public static string GetCoordinateString(int index) {
            GetCoordinates(index, out int x, out int y);
            return "(" + x + ", " + y + ")";
        }

        /// <summary>
        /// World-space position of the tile at ground level.
        /// </summary>
        public static Vector3 GetPosition(int index) {
            GetCoordinates(index, out int x, out int y);
            return GetPosition(x, y);
        }

        public static Vector3 GetPosition(int x, int y) {
            return new Vector3(x, 0, y);
        }

        public static Vector3 GetPositionTileCenter(int index) {
            return GetPosition(index);
        }

        #endregion

        #region Validity and borders

        public static bool IsValid(int index) {
            return index >= 0 && index < World.SizeIndex;
        }

        public static bool IsValid(int x, int y) {
            return x >= 0 && y >= 0 && x < World.Size && y < World.Size;
        }

        public static bool IsValid(int x, int y, int size) {
            return x >= 0 && y >= 0 && x < size && y < size;
        }

        public static bool IsValid(Int2 coordinates) {
            return IsValid(coordinates.x, coordinates.y);
        }

        /// <summary>
        /// True for tiles in the outermost row or column of the map.
        /// </summary>
        public static bool IsBorder(int index) {
            GetCoordinates(index, out int x, out int y);
            return x == 0 || y == 0 || x == World.Size - 1 || y == World.Size - 1;
        }

        /// <summary>
        /// True for valid tiles at least borderSize tiles away from every map edge.
        /// </summary>
        public static bool IsValidAndNotBorder(int index, int borderSize = 1) {
            if (!IsValid(index))
                return false;

            GetCoordinates(index, out int x, out int y);
            return x >= borderSize && y >= borderSize && x < World.Size - borderSize && y < World.Size - borderSize;
        }

        /// <summary>
        /// The map edge nearest to the tile, named by the direction that leads off the map there.
        /// A corner tile reports South or North before East or West.
        /// </summary>
        public static Direction GetBorderDir(int index) {
            Direction best = Direction.South;
            int bestDistance = int.MaxValue;
            for (int i = 0; i < 4; i++) {
                int distance = DistanceToBorder(index, directions[i]);
                if (distance < bestDistance) {
                    best = directions[i];
                    bestDistance = distance;
                }
            }

            return best;
        }

        public static int DistanceToBorder(int index, Direction border) {
            GetCoordinates(index, out int x, out int y);
            return DistanceToBorder(x, y, border);
        }

        /// <summary>
        /// Tiles between (x, y) and the given map edge; 0 on the edge row itself.
        /// </summary>
        public static int DistanceToBorder(int x, int y, Direction border) {
            switch (border) {
                case Direction.South: return y;
                case Direction.East: return World.Size - 1 - x;
                case Direction.North: return World.Size - 1 - y;
                case Direction.West: return x;
            }

            throw new ArgumentOutOfRangeException(nameof(border));
        }

        /// <summary>
        /// A random tile on the given map edge, at least margin tiles from the corners. The
        /// deterministic variant draws from the world's seeded generator.
        /// </summary>
        public static int GetRandomTileOnBorder(Direction border, bool deterministic = false, int margin = 0) {
            int i = deterministic
                ? ManagerBehaviour<World>.instance.deterministicRandom.Next(margin, World.Size - margin)
                : UnityEngine.Random.Range(margin, World.Size - margin);
            switch (border) {
                case Direction.South: return GetIndex(i, 0);
                case Direction.East: return GetIndex(World.Size - 1, i);
                case Direction.North: return GetIndex(i, World.Size - 1);
                case Direction.West: return GetIndex(0, i);
            }

            throw new ArgumentOutOfRangeException(nameof(border));
        }

        /// <summary>
        /// Appends the tiles of the rectangle spanned by two corner tiles, both included, that
        /// pass the filter (all of them when it is null).
        /// </summary>
        public static void GetAllTilesRect(int cornerA, int cornerB, List<int> tiles, Func<int, bool> filter) {
            GetCoordinates(cornerA, out int ax, out int ay);
            GetCoordinates(cornerB, out int bx, out int by);
            for (int y = Mathf.Min(ay, by); y <= Mathf.Max(ay, by); y++) {
                for (int x = Mathf.Min(ax, bx); x <= Mathf.Max(ax, bx); x++) {
                    int tile = GetIndex(x, y);
                    if (filter == null || filter(tile))
                        tiles.Add(tile);
                }
            }
        }

        #endregion

        #region Moves and directions

        /// <summary>
        /// The neighbour in the given direction, or -1 when that step leaves the map.
        /// </summary>
        public static int Move(int index, int direction) {
            GetCoordinates(index, out int x, out int y);
            return Move(x, y, direction);
        }

        public static int Move(int index, Direction direction) {
            return Move(index, (int) direction);
        }

        public static int Move(int x, int y, int direction) {
            Move(ref x, ref y, direction);
            return IsValid(x, y) ? GetIndex(x, y) : -1;
        }

        /// <summary>
        /// Steps the coordinates without any bounds check; callers test IsValid afterwards.
        /// </summary>
        public static void Move(ref int x, ref int y, int direction) {
            x += dirX[direction];
            y += dirY[direction];
        }

        /// <summary>
        /// Quarter turn of an offset: (1, 0) becomes (0, 1).
        /// </summary>
        public static void Rotate(ref int dx, ref int dy) {
            int tmp = dx;
            dx = -dy;
            dy = tmp;
        }

        public static bool IsAdjacent(int a, int b) {
            GetCoordinates(a, out int ax, out int ay);
            GetCoordinates(b, out int bx, out int by);
            int dx = Mathf.Abs(ax - bx), dy = Mathf.Abs(ay - by);
            return (dx | dy) != 0 && dx <= 1 && dy <= 1;
        }

        /// <summary>
        /// Direction pointing from one tile towards another, from the signs of the coordinate
        /// differences; Direction.Invalid for the same tile.
        /// </summary>
        public static byte GetDirection(int from, int to) {
            return GetDirectionNonAdjacent(from, to);
        }

        /// <summary>
        /// Direction from one tile to an adjacent one, or Direction.Invalid when they are not
        /// neighbours.
        /// </summary>
        public static Direction GetDirection(int fromX, int fromY, int toX, int toY) {
            int dx = toX - fromX, dy = toY - fromY;
            if (dx < -1 || dx > 1 || dy < -1 || dy > 1)
                return Direction.Invalid;
            return (Direction) GetDirectionNonAdjacent(fromX, fromY, toX, toY);
        }

        /// <summary>
        /// Nearest of the four cardinal directions to the facing of a rotation; North is
        /// Quaternion.identity, East is a yaw of 90 degrees.
        /// </summary>
        public static byte GetDirection(this Quaternion rotation) {
            Vector3 forward = rotation * Vector3.forward;
            int quarter = Mathf.RoundToInt(Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg / 90f) & 3;
            switch (quarter) {
                case 0: return (byte) Direction.North;
                case 1: return (byte) Direction.East;
                case 2: return (byte) Direction.South;
                default: return (byte) Direction.West;
            }
        }

        public static byte GetDirectionNonAdjacent(int from, int to) {
            GetCoordinates(from, out int fromX, out int fromY);
            GetCoordinates(to, out int toX, out int toY);
            return GetDirectionNonAdjacent(fromX, fromY, toX, toY);
        }

        /// <summary>
        /// A cardinal direction (0 to 3) when both tiles share a row or column, otherwise the
        /// diagonal (4 to 7) of the quadrant the target lies in.
        /// </summary>
        public static byte GetDirectionNonAdjacent(int fromX, int fromY, int toX, int toY) {
            int sx = Math.Sign(toX - fromX), sy = Math.Sign(toY - fromY);
            for (int i = 0; i < dirX.Length; i++) {
                if (dirX[i] == sx && dirY[i] == sy)
                    return (byte) i;
            }

            return (byte) Direction.Invalid;
        }

        public static byte InvertDirection(byte direction) {
            return (byte) InvertDirection((Direction) direction);
        }

        public static Direction InvertDirection(Direction direction) {
            switch (direction) {
                case Direction.South: return Direction.North;
                case Direction.East: return Direction.West;
                case Direction.North: return Direction.South;
                case Direction.West: return Direction.East;
                case Direction.SouthEast: return Direction.NorthWest;
                case Direction.NorthWest: return Direction.SouthEast;
                case Direction.SouthWest: return Direction.NorthEast;
                case Direction.NorthEast: return Direction.SouthWest;
            }

            return Direction.Invalid;
        }

        /// <summary>
        /// Rotation whose forward axis points along the direction.
        /// </summary>
        public static Quaternion GetRotation(Direction direction) {
            return GetRotation((byte) direction);
        }

        public static Quaternion GetRotation(byte direction) {
            if (direction >= dirX.Length)
                return Quaternion.identity;
            return Quaternion.LookRotation(new Vector3(dirX[direction], 0, dirY[direction]));
        }

        #endregion

        #region Distances

        public static float Distance(int a, int b) {
            return Mathf.Sqrt(DistanceSq(a, b));
        }

        public static float Distance(int x1, int y1, int x2, int y2) {
            return Mathf.Sqrt(DistanceSq(x1, y1, x2, y2));
        }

        /// <summary>
        /// Distance in tiles between two world positions, measured on the ground plane.
        /// </summary>
        public static float Distance(Vector3 a, Vector3 b) {
            float dx = a.x - b.x, dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        public static float DistanceSq(int a, int b) {
            GetCoordinates(a, out int ax, out int ay);
            GetCoordinates(b, out int bx, out int by);
            return DistanceSq(ax, ay, bx, by);
        }

        public static float DistanceSq(int x1, int y1, int x2, int y2) {
            float dx = x1 - x2, dy = y1 - y2;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Straight-line distance between two tiles.
        /// </summary>
        public static float DistanceStraight(int a, int b) {
            return Distance(a, b);
        }

        public static int ManhattanDistance(int a, int b) {
            GetCoordinates(a, out int ax, out int ay);
            GetCoordinates(b, out int bx, out int by);
            return Mathf.Abs(ax - bx) + Mathf.Abs(ay - by);
        }

        /// <summary>
        /// Steps along the longer axis between two tiles; for tiles in one row or column, the
        /// number of single steps from one to the other.
        /// </summary>
        public static int AxisDistance(int a, int b) {
            GetCoordinates(a, out int ax, out int ay);
            GetCoordinates(b, out int bx, out int by);
            return Mathf.Max(Mathf.Abs(ax - bx), Mathf.Abs(ay - by));
        }

        #endregion

        #region Connectivity

        /// <summary>
        /// The connectivity bit of the step from one tile to an adjacent one; 0 when they are not
        /// neighbours.
        /// </summary>
        public static byte GetConnectivity(int from, int to) {
            if (!IsAdjacent(from, to))
                return 0;
            return GetConnectivity(GetDirection(from, to));
        }

        public static byte GetConnectivity(byte direction) {
            return (byte) (1 << direction);
        }

        public static byte ConnectivitySetDir(byte connectivity, byte direction) {
            return (byte) (connectivity | GetConnectivity(direction));
        }

        public static byte ConnectivitySetDir(byte connectivity, Direction direction) {
            return ConnectivitySetDir(connectivity, (byte) direction);
        }

        public static Direction[] GetDirsFromConnectivity(byte connectivity) {
            var dirs = new List<Direction>(8);
            GetDirsFromConnectivity(connectivity, dirs);
            return dirs.ToArray();
        }

        /// <summary>
        /// Appends the directions whose bits are set, lowest bit first.
        /// </summary>
        public static void GetDirsFromConnectivity(byte connectivity, List<Direction> dirs) {
            for (int i = 0; i < 8; i++) {
                if ((connectivity & (1 << i)) != 0)
                    dirs.Add((Direction) i);
            }
        }

        public static byte GetConnectivityFromDirs(IEnumerable<Direction> dirs) {
            int connectivity = 0;
            foreach (Direction dir in dirs)
                connectivity |= 1 << (byte) dir;
            return (byte) connectivity;
        }

        public static int GetDirCountFromConnectivity(byte connectivity) {
            int count = 0;
            for (int c = connectivity; c != 0; c &= c - 1)
                count++;
            return count;
        }

        #endregion

        #region Regions

        /// <summary>
        /// Mesh regions are REGION_SIZE tiles square, indexed row-major over World.RegionCount.
        /// </summary>
        public static int GetRegionIndex(int rx, int ry) {
            return rx + ry * World.RegionCount;
        }

        public static void GetRegionCoordinates(int region, out int rx, out int ry) {
            rx = region % World.RegionCount;
            ry = region / World.RegionCount;
        }

        public static void GetRegionForTile(int x, int y, out int rx, out int ry) {
            rx = x / World.REGION_SIZE;
            ry = y / World.REGION_SIZE;
        }

        #endregion
    }
}
