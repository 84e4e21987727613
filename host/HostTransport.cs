// The parts of air and water transport that no content model expresses, made by the host as the engine would load
// them with the base game's scene and prefabs: the networks that aircraft and ships move on (scene objects), the
// airfield's blank look with the point its aircraft take off from and land on, and, once the content folder is read,
// the components of the warehouses' depots and of the warehouses that own them which have no model.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostTransport {
    /// <summary>Missing art: the airfield's blank look, with the spot its aircraft take off from and land on.</summary>
    public static IEnumerable<Object> Assets() {
      var airfield = new GameObject("AirfieldVisualization", typeof(MeshFilter), typeof(MeshRenderer));
      airfield.SetActive(false);
      new GameObject("Runway").transform.SetParent(airfield.transform, false);
      Resources.Add("HostPrefabs/AirfieldVisualization", airfield);
      airfield.SetActive(true);
      return new Object[] { airfield };
    }

    /// <summary>The game scene's networks of aircraft (every tile) and ships (the water tiles), after the World.</summary>
    public static void Networks() {
      var air = new GameObject("AirNetworkManager");
      air.SetActive(false);
      air.AddComponent<AirNetworkManager>().networkName = "Air";
      air.SetActive(true);
      var water = new GameObject("WaterNetworkManager");
      water.SetActive(false);
      water.AddComponent<WaterNetworkManager>().networkName = "Water";
      water.SetActive(true);
    }

    /// <summary>
    /// Completes the depots of the content folder: a depot is a module of a warehouse (LogisticNetworkModule) that
    /// the warehouse's destinations tab offers as a slot's source (ManualDestinationSource), with the dispatcher of
    /// its kind of vehicle. A warehouse that owns depots lists them through its WarehouseManualDestinationManager.
    /// Runs before HostIndustry.Complete, which gives every building with a dispatcher its transport manager.
    /// </summary>
    public static void Complete(List<Object> loaded) {
      foreach (Building building in loaded.OfType<Building>()) {
        GameObject go = building.gameObject;
        JITVehicleFleet fleet = building.GetComponent<JITVehicleFleet>();
        if (fleet && building.GetComponent<ModuleSharedProductStorage>()) {
          go.AddComponent<LogisticNetworkModule>();
          var source = go.AddComponent<ManualDestinationSource>();
          SerializedData.Set(source, "_fleet", fleet);
          SerializedData.Set(source, "_paymentHandler", building.GetComponent<DefaultTransportRequestPaymentHandlerBehaviour>());
          SerializedData.Set(source, "_vehicleQueue", building.GetComponent<VehicleQueue>());
        }
        Airfield airfield = building.GetComponent<Airfield>();
        if (airfield) {
          // The model looks its spot up among the active children, and the host's prefabs are kept inactive.
          airfield.originPosition = go.GetComponentsInChildren<Transform>(true).First(t => t.name == "Runway");
          var dispatcher = go.AddComponent<AirTransportJobVehicleDispatcher>();
          dispatcher.fleet = fleet;
          dispatcher.maxDispatchedVehiclesDaily = 4;
        }
        ManualDestinationManager destinations = building.GetComponent<ManualDestinationManager>();
        if (building.GetComponent<MultiModuleOwner>() && destinations && destinations.GetType() == typeof(ManualDestinationManager))
          Copy(destinations, go.AddComponent<WarehouseManualDestinationManager>());
      }
    }

    /// <summary>Moves a component's serialized fields to one of a derived type that takes its place on the prefab.</summary>
    private static void Copy<T>(T from, T to) where T : MonoBehaviour {
      for (System.Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
        foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
          field.SetValue(to, field.GetValue(from));
      Object.DestroyImmediate(from);
    }
  }
}
