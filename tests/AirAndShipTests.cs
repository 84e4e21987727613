using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Air and water transport: the depots of the player's warehouses, whose aircraft and ships carry goods between them.</summary>
  public class AirAndShipTests
  {
    [Fact]
    public void AnAircraftFliesWheatFromAWarehousesAirfieldToAnotherWarehousesAirfield()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var towns = SettlementManager.instance.settlements.ToList();
        Building from = PlayedGame.Place("Warehouse", towns[0].region.center);
        Building to = PlayedGame.Place("Warehouse", towns.Last().region.center);
        Building airfieldFrom = PlayedGame.Place("Airfield", from.tile, from);
        Building airfieldTo = PlayedGame.Place("Airfield", to.tile, to);
        from.storage.Put(wheat, 20);
        System.Console.WriteLine($"towns {towns.Count} from {from.tile} to {to.tile} af {airfieldFrom.tile} {airfieldTo.tile}");

        ManualDestinationSlot slot = PlayedGame.SendTo(from, to);
        // The slot's row in the destinations tab: its product, and the depot it is sent through.
        var row = new GameObject("Slot").AddComponent<ManualDestinationSlotViewModel>();
        row.slot = slot;
        row.destinationsManager = from.manualDestinations;
        Engine.Step();
        row.SetProduct(wheat);
        ManualSlotDepotItemViewModel depot = row.sources.Single(s => !s.isDefault);
        System.Console.WriteLine($"depots {row.sources.Count} {depot.sourceName} canSelect {depot.canSelect}");
        row.SetSourcePrefab(depot.sourcePrefab);
        System.Console.WriteLine($"slot source {slot.source} product {slot.product}");

        for (int d = 0; d < 6; d++)
        {
          PlayedGame.RunDays(1);
          var v = VehicleManager.instance.vehicles.FirstOrDefault();
          System.Console.WriteLine($"day {d} vehicles {VehicleManager.instance.activeVehicles} {(v ? v.name + " " + v.transform.position : "")} from {from.storage.Count(wheat)} to {to.storage.Count(wheat)} err {slot.validationError.type}");
        }
        Assert.True(to.storage.Count(wheat) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
