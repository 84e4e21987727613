using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Air and water transport: the depots of the player's warehouses, whose aircraft and ships carry goods between them.</summary>
  public class AirAndShipTests
  {
    /// <summary>
    /// The row of a new slot of the warehouse's destinations tab, sending the product to the destination, and its
    /// choice of depots (the warehouse's own trucks first).
    /// </summary>
    private static ManualDestinationSlotViewModel SlotRow(Building origin, Building destination, ProductDefinition product)
    {
      ManualDestinationSlot slot = PlayedGame.SendTo(origin, destination);
      var go = new GameObject("Slot");
      go.SetActive(false);
      var row = go.AddComponent<ManualDestinationSlotViewModel>();
      row.slot = slot;
      row.destinationsManager = origin.manualDestinations;
      go.SetActive(true);
      Engine.Step();
      row.SetProduct(product);
      return row;
    }

    [Fact]
    public void AnAircraftFliesGoodsFromAWarehousesAirfieldToTheAirfieldOfTheWarehouseChosenAndTheFlightIsPaid()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var towns = SettlementManager.instance.settlements;
        Building from = PlayedGame.Place("Warehouse", towns[0].region.center);
        Building to = PlayedGame.Place("Warehouse", towns.Skip(1).OrderBy(t => Tile.Distance(t.region.center, from.tile)).First().region.center);
        Building airfield = PlayedGame.Place("Airfield", from.tile, from);
        from.storage.Put(wheat, 20);
        GameDate start = TimeManager.instance.today;

        // Until the destination has an airfield too, the slot can't go by air.
        ManualDestinationSlotViewModel row = SlotRow(from, to, wheat);
        ManualSlotDepotItemViewModel depot = row.sources.Single(s => !s.isDefault);
        Assert.False(depot.canSelect);
        PlayedGame.Place("Airfield", to.tile, to);
        Assert.True(depot.canSelect);
        row.SetSourcePrefab(depot.sourcePrefab);
        Assert.Same(airfield.GetComponent<ManualDestinationSource>(), row.slot.source);

        // The aircraft takes off from the airfield, flies above the land and lands at the other one.
        float runway = airfield.GetComponent<Airfield>().originPos.y, highest = runway;
        Object.FindObjectOfType<SpeedControlsViewModel>().SetLevel(2);
        for (int i = 0; i < 600 && VehicleManager.instance.activeVehicles == 0; i++) Engine.Step();
        Vehicle aircraft = VehicleManager.instance.vehicles.Single();
        Assert.IsType<AircraftMover>(aircraft.mover);
        GameDate end = start.AddDays(8);
        while (TimeManager.instance.today < end && to.storage.Count(wheat) == 0)
        {
          Engine.Step();
          highest = Mathf.Max(highest, aircraft.transform.position.y);
        }
        Assert.Equal(20, to.storage.Count(wheat));
        Assert.Equal(0, from.storage.Count(wheat));
        Assert.True(highest >= runway + 4);
        Assert.True(PlayedGame.Expenses("TransportRoutes", start) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
