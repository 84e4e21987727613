/*
 * Test harness that builds a route once the world reports ready, spawns a vehicle on it and then
 * drives vehicles from key presses. The route is for boats, aircraft, road or rail, depending on
 * flags. OnWorldBecameReady fills path, startTile, endTile and vehicle. Update and Batched read
 * these values, so the keys depend on that callback having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

public class VehicleAIMoverTest : MonoBehaviour, IWorldReadyListener
{
    public Vehicle prefab;
    public float timeBetweenSpawns = 0.05f;
    public int batchCount = 1000;

    /// <summary>
    /// Route tiles. InstantiateVehicle places each vehicle on path[0], so the list must be
    /// non-empty before any spawn.
    /// </summary>
    private List<int> path = new List<int>();
    private Vehicle vehicle;
    private int startTile = 0;
    private int endTile = 0;

    public Building airfieldPrefab;

    public bool bridges;
    public bool rails;
    public bool boats;
    public bool air;

    /// <summary>
    /// Holds the running batch coroutine, or null when idle. J only starts a batch while this is
    /// null.
    /// </summary>
    private Coroutine _batched;
    private Building _airfieldStart;
    private Building _airfieldEnd;

    /// <summary>
    /// Returns two L-shaped routes that include both ends. paths[0] goes x first, while paths[1]
    /// goes y first. For start (0,0) and end (2,1), paths[0] is (0,0),(1,0),(2,0),(2,1) and
    /// paths[1] is (0,0),(0,1),(1,1),(2,1).
    /// </summary>
    private static int[][] FindPaths(int start, int end)
    {
        var paths = new int[2][];


        Int2 c1 = Tile.GetCoordinates(start);
        Int2 c2 = Tile.GetCoordinates(end);
        int dx = c2.x - c1.x;
        int dy = c2.y - c1.y;

        int dxn = (dx > 0) ? 1 : -1;
        int dyn = (dy > 0) ? 1 : -1;

        int udx = Mathf.Abs(dx);
        int udy = Mathf.Abs(dy);

        // Counts one tile per step on each axis plus the start, so the corner tile counts once.
        int len = udx + udy + 1;
        paths[0] = new int[len];
        paths[1] = new int[len];


        Int2 p1 = c1;
        Int2 p2 = c2;
        for (int i = 0; i < Mathf.Abs(dx); ++i)
        {
            paths[0][i] = Tile.GetIndex(p1);
            p1.x += dxn;
            paths[1][len - 1 - i] = Tile.GetIndex(p2);
            p2.x -= dxn;
        }

        
        // Runs udy+1 times so the end tile is written too. paths[1] is filled backwards from its
        // last slot.
        for (int i = 0; i <= udy; ++i)
        {
            paths[0][i + Mathf.Abs(dx)] = Tile.GetIndex(p1);
            p1.y += dyn;
            paths[1][len - 1 - i - Mathf.Abs(dx)] = Tile.GetIndex(p2);
            p2.y -= dyn;
        }
        return paths;
    }

    public void Update()
    {
        var cn = rails ? ConnectivityNetworks.Rail : ConnectivityNetworks.Road;
        if (Input.GetKeyDown(KeyCode.U))
        {
            var path = cn.vehiclePathfinder.FindPath(startTile, endTile);
            path.WaitForReady();
            vehicle.mover.Move(path.tiles.AsEnumerable().Reverse().ToList(), default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            var path = cn.vehiclePathfinder.FindPath(startTile, endTile);
            path.WaitForReady();
            vehicle.mover.Move(path.tiles, default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
        }
        // K spawns a new vehicle that runs ten reversed-then-forward rounds, which makes twenty
        // legs in one list. U and Z instead move the existing vehicle.
        if (Input.GetKeyDown(KeyCode.K))
        {
            var vehicle = InstantiateVehicle();

            var path = cn.vehiclePathfinder.FindPath(startTile, endTile);
            path.WaitForReady();

            var tiles = new List<int>();
            for (int i = 0; i != 10; ++i)
            {
                tiles.AddRange(path.tiles.AsEnumerable().Reverse().Concat(path.tiles));
            }
            vehicle.mover.Move(tiles, default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
        }

        if (_batched == null && Input.GetKeyDown(KeyCode.J))
        {
            _batched = StartCoroutine(Batched());
        }
    }

    /// <summary>
    /// Copies path once, then spawns batchCount vehicles on that copy, one every timeBetweenSpawns.
    /// With the defaults that is 1000 vehicles over about 50 seconds.
    /// </summary>
    private System.Collections.IEnumerator Batched()
    {
        var pInt = new List<int>();
        pInt.AddRange(path);
        for (int i = 0; i != batchCount; ++i)
        {
            InstantiateVehicle().mover.Move(pInt, default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
            yield return new WaitForSeconds(timeBetweenSpawns);
        }
        _batched = null;
    }

    private Vehicle InstantiateVehicle()
    {
        var vehicle = Instantiate(prefab.gameObject, World.Pos(path[0]), Quaternion.identity).GetComponent<Vehicle>();

        // The rails flag requires a TrainVehicle prefab, otherwise the cast throws.
        if (rails)
        {
            ((TrainVehicle)vehicle).SetWagonCount(10);
        }

        // Aircraft start at the start airfield's origin, so both airfields must already exist.
        if (air)
        {
            vehicle.GetComponent<AircraftMover>().SetPathInformation(_airfieldStart, _airfieldEnd, false);
            vehicle.transform.position = _airfieldStart.GetComponent<Airfield>().originPosition.position;
        }

        vehicle.transform.parent = SceneFolders.GetFolder("TestVehicles");

        VehicleManager.instance.Register(vehicle.GetComponent<Vehicle>());
        return vehicle;
    }

    [ContextMenu("Do Terraforming")]
    private void DoTerraforming()
    {
        var landscape = new Dictionary<int, byte>();

        // Sets every edge from (10,10) to (119,119) to one value, which is 12100 entries, then
        // post-processes and applies them.
        for (int i = 10; i != 120; ++i)
        for (int j = 10; j != 120; ++j)
        {
            landscape.Add(TileEdge.GetIndex(i, j), 11);
        }
        World.Terraforming.PostProcessTerraformingOperation(landscape);
        World.Terraforming.Terraform(landscape);
    }

    [ContextMenu("Do Terraforming")]
    private void DoTerraformingBridges()
    {
        var landscape = new Dictionary<int, byte>();

        for (int i = 10; i != 250; ++i)
            for (int j = 10; j != 20; ++j)
            {
                landscape.Add(TileEdge.GetIndex(i, j), 11);
            }
        World.Terraforming.PostProcessTerraformingOperation(landscape);
        World.Terraforming.Terraform(landscape);
    }

    /// <summary>
    /// Checks the modes in order: boats, then air, then road or rail. Only the first match among
    /// boats and air runs. Boats get an L-route through (20,60), and air gets a two-tile hop
    /// between new airfields. Otherwise road or rail is built from (128,1) via (128,128) to
    /// (255,128).
    /// </summary>
    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
        if (boats)
        {
            startTile = Tile.GetIndex(20, 20);
            var mid = Tile.GetIndex(20, 60);
            endTile = Tile.GetIndex(50, 100);

            DoTerraforming();

            path = FindPaths(startTile, mid)[0].Concat(FindPaths(mid, endTile)[0]).ToList();
            vehicle = InstantiateVehicle();
            // The reversed copy makes the route a round trip. The vehicle was already placed at
            // path[0], so that position is unaffected.
            path.AddRange(path.AsEnumerable().Reverse().ToList());

            return;
        }

        if (air)
        {
            startTile = Tile.GetIndex(20, 20);
            endTile = Tile.GetIndex(200, 200);

            _airfieldStart = Building.Create(airfieldPrefab, 20, 20, Direction.South, Player.activeActor);
            _airfieldEnd = Building.Create(airfieldPrefab, 200, 200, Direction.South, Player.activeActor);

            path.Add(Tile.GetIndex(_airfieldStart.GetComponent<Airfield>().originPosition.position));
            path.Add(Tile.GetIndex(_airfieldEnd.GetComponent<Airfield>().originPosition.position));

            vehicle = InstantiateVehicle();

            return;
        }

        if (bridges)
        {
            DoTerraformingBridges();
            WormholeManager.instance.Update();
        }

        startTile = Tile.GetIndex(128, 1);
        var mid2 = Tile.GetIndex(128, 128);
        endTile = Tile.GetIndex(255, 128);

        var cn = rails ? ConnectivityNetworks.Rail : ConnectivityNetworks.Road;
        var args = new PathfinderArguments();
        // Works on a copy, so clearing the option leaves standardArguments unchanged.
        cn.realityLayer.buildPathfinder.standardArguments.CopyTo(args);
        args.options &= ~PathfinderOptions.TAKE_FIRST_PATH_IN_DISTANCE;
        var p1 = cn.realityLayer.buildPathfinder.FindPath(startTile, mid2, args);
        var p2 = cn.realityLayer.buildPathfinder.FindPath(mid2, endTile, args);

        cn.realityLayer.PlacePath(p1.tiles);
        cn.realityLayer.PlacePath(p2.tiles);
        if (rails)
        {
            cn.realityLayer.PlacePath(new List<int>(new[] { Tile.GetIndex(128, 127), Tile.GetIndex(129, 128) }));
        }

        // Distinct drops the midpoint that both legs share, and the reversed copy then adds the
        // return trip.
        path = p1.tiles.Concat(p2.tiles).Distinct().ToList();
        vehicle = InstantiateVehicle();
        path.AddRange(path.AsEnumerable().Reverse().ToList());
        
    }
}
