// What the host prints of a running game: what the player reads off the screen (the date on the calendar, the money
// in the overview, the buildings and settlements on the map) and, once the world is generated, what the map shows
// of it: its size and terrain, regions, settlements, resource sites, the State's roads and the competitors.
using System;
using System.Linq;
using ProjectAutomata;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostReport {
    /// <summary>The generated world; a run with the same seed and choices prints the same lines.</summary>
    public static void World() {
      ProjectAutomata.World world = ProjectAutomata.World.instance;
      byte[] heights = world.height.GetHeightData();
      int water = Enumerable.Range(0, ProjectAutomata.World.SizeIndex).Count(world.water.IsWater);
      uint terrain = 2166136261;
      foreach (byte h in heights) terrain = (terrain ^ h) * 16777619;
      // The seed as the pause menu shows it: the world's parameters, which a loaded game takes from its save.
      Console.WriteLine($"[world] seed {MainMenu.instance.worldSeed}, {ProjectAutomata.World.Size} x {ProjectAutomata.World.Size} tiles: " +
                        $"heights {heights.Min()}..{heights.Max()}, {water} water tiles, terrain #{terrain:x8}");
      var regions = RegionManager.instance.regions.ToList();
      Console.WriteLine($"[world] {regions.Count} regions: " + string.Join(", ", regions.Select(r => $"{r.regionName} {Tile.GetCoordinateString(r.center)}")));
      var settlements = SettlementManager.instance.settlements;
      Console.WriteLine($"[world] {settlements.Count} settlements: " +
                        string.Join(", ", settlements.Select(s => $"{s.settlementName} ({s.type.settlementTypeName}, {s.population} people)")));
      var nodes = world.resourceNodes.resourceNodes.Where(n => n != null).ToList();
      int sites = regions.Sum(r => r.resourceSites.Count);
      Console.WriteLine($"[world] {nodes.Count} resource nodes in {sites} sites: " +
                        string.Join(", ", nodes.GroupBy(n => n.resourceProduct.productName).Select(g => $"{g.Key} x{g.Count()}")));
      ConnectivityNetworkLayer roads = ConnectivityNetworks.Road.realityLayer;
      int roadTiles = Enumerable.Range(0, ProjectAutomata.World.SizeIndex).Count(t => roads.At(t));
      Console.WriteLine($"[world] the State: {roadTiles} road tiles, connections to the map's edges at " +
                        string.Join(", ", State.instance.stateConnections.Select(Tile.GetCoordinateString)));
      Console.WriteLine($"[world] {AiPlayerManager.instance.aiPlayers.count} AI players: " + string.Join(", ", AiPlayerManager.instance.aiPlayers.Select(p => p.actorName)));
    }

    /// <summary>The calendar and the money, as the HUD shows them each day, and its world events panel when it changes.</summary>
    public static void Day() {
      Console.WriteLine($"[screen] {TimeManager.instance.dateVisual}  money {Money()}");
      string events = string.Join(", ", Object.FindObjectOfType<WorldEventManagerViewModel>().worldEvents.Where(e => e != null).Select(e => e.eventName)) +
                      string.Concat(Object.FindObjectOfType<WorldEventStatusUI>().objectiveStatuses.Select(s => $"; objective: {s.currentStatus}"));
      if (events != s_Events) Console.WriteLine($"[screen] world events: {s_Events = events}");
    }

    private static string s_Events;

    /// <summary>What the player reads off the screen when the host stops.</summary>
    public static void Screen() {
      Console.WriteLine($"[screen] date {TimeManager.instance.dateVisual}; money {Money()}; " +
                        $"{BuildingManager.instance.buildingsList.Count} buildings; {SettlementManager.instance.settlementCount} settlements");
    }

    private static string Money() => Object.FindObjectOfType<MoneyOverviewUI>().balanceString;
  }
}
