/*
 * Turns a selection held in BlueprintCreationData into a serializable Blueprint. Buildings,
 * modules, connectivity tiles and bridge points are stored with positions from a shared
 * BlueprintPositionsCalculator in place of their original world positions. Create first
 * initializes that calculator with the selection, then has the selection compute its width and
 * height around the calculator's central position. It then copies name, cost and size and converts
 * each building, tile and bridge in turn. AddBuildingModules reads the same static calculator, so
 * its positions only make sense while a Create call is running.
 */
using System.Collections.Generic;
using BuildModes;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints
{
	[System.Serializable]
	public class Blueprint
	{
		public readonly List<BlueprintBuildingData> buildingsData = new List<BlueprintBuildingData>();

		public readonly List<ConnectivityTileData> connectivityData = new List<ConnectivityTileData>();

		public readonly List<BridgeData> bridgesData = new List<BridgeData>();

		public bool isInTheWorkshop;

		public ulong workshopId;

		public bool isLoadedFromWorkshop;

		private string _name = "New Blueprint";

		public string costString = "0$";

		public int width;

		public int height;

		public string sizeText = "0x0";

		/// <summary>
		/// Each new Blueprint records the id of the game module active when it is constructed, so
		/// the module repository instance must exist by then.
		/// </summary>
		public string version = ProjectAutomata.CachedManagerBehaviour<ProjectAutomata.GameModuleRepository>.instance.currentModule.id;

		/// <summary>
		/// One calculator is shared by every Create call and by AddBuildingModules; each Create
		/// re-runs Init on it, so its state reflects the selection last passed to Create.
		/// </summary>
		private static BlueprintPositionsCalculator positionsCalculator = new BlueprintPositionsCalculator();

		public string name => _name;

		public static Blueprint Create(BlueprintCreationData blueprintData)
		{
			BlueprintPositionsCalculator calculator = positionsCalculator;
			calculator.Init(blueprintData);
			// Must come after Init because it needs centralPosition; the width and height copied
			// below are the values it produces.
			blueprintData.CalculateSize(calculator.centralPosition);

			var result = new Blueprint();
			result.SetName(blueprintData.name);
			result.costString = blueprintData.costString;
			result.width = blueprintData.width;
			result.height = blueprintData.height;
			// For example, width 3 and height 5 give "3x5".
			result.sizeText = result.width + "x" + result.height;

			for (int i = 0; i < blueprintData.buildings.Count; i++)
			{
				Building building = blueprintData.buildings[i];
				var buildingData = new BlueprintBuildingData(building, calculator.GetPosition(building));
				// Buildings without a module owner never reach SetModules, so their modulesDatas
				// stays null.
				if (building.moduleOwner)
					AddBuildingModules(building, buildingData);

				result.buildingsData.Add(buildingData);
			}

			foreach (ConnectivityTileData connectivityTilesDatum in blueprintData.connectivityTilesData)
			{
				// The stored world position is turned into a tile index, and the calculator maps
				// that index to the position kept in the blueprint.
				int index = Tile.GetIndex(connectivityTilesDatum.position);
				var data = connectivityTilesDatum;
				data.position = calculator.GetPositionForConnectivityTile(index);
				result.connectivityData.Add(data);
			}

			foreach (BridgeData bridge in blueprintData.bridges)
			{
				int rampOneTile = Tile.GetIndex(bridge.rampOnePos);
				int rampTwoTile = Tile.GetIndex(bridge.rampTwoPos);
				int roadOneTile = Tile.GetIndex(bridge.roadOnePos);
				int roadTwoTile = Tile.GetIndex(bridge.roadTwoPos);
				// All four bridge points, both ramps and both road ends, are remapped through the
				// same tile-index lookup as connectivity tiles.
				var bridgeData = bridge;
				bridgeData.rampOnePos = calculator.GetPositionForConnectivityTile(rampOneTile);
				bridgeData.rampTwoPos = calculator.GetPositionForConnectivityTile(rampTwoTile);
				bridgeData.roadOnePos = calculator.GetPositionForConnectivityTile(roadOneTile);
				bridgeData.roadTwoPos = calculator.GetPositionForConnectivityTile(roadTwoTile);
				result.bridgesData.Add(bridgeData);
			}
		
		return result;
	}

	public void SetName(string newName)
		{
			_name = newName;
		}

		private static void AddBuildingModules(Building ownerInstance, BlueprintBuildingData data)
		{
			// Returning here also leaves modulesDatas null for owners with no modules.
			if (!ownerInstance.moduleOwner || ownerInstance.moduleOwner.modules.Count == 0)
				return;

			// The pooled lists are only read by SetModules, which builds its own
			// BlueprintModuleData entries, so they can go back to the pool right after.
			List<Module> instances = ListPool<Module>.Get();
			List<Vector3> positions = ListPool<Vector3>.Get();
			foreach (Module module in ownerInstance.moduleOwner.modules)
			{
				// Rejected modules are skipped in both lists together, so instances and positions
				// stay aligned by index.
				if (BlueprintCreateMode.ModuleAllowedForBlueprint(module))
				{
					instances.Add(module);
					positions.Add(positionsCalculator.GetPosition(module));
				}
			}

			data.SetModules(instances, positions);
			ListPool<Module>.Return(instances);
			ListPool<Vector3>.Return(positions);
		}
	}

	[System.Serializable]
	public class BlueprintBuildingData
	{
		public SavegamePrefabIdentifier prefabIdentifier;

		public SerializableVector3 position;

		public Direction direction;

		public List<BlueprintModuleData> modulesDatas;

		public BlueprintBuildingType buildingType;

		public BlueprintBuildingData(Building buildingInstance, Vector3 position)
		{
			// The first matching component wins, checked in the order Factory, Farm, Warehouse,
			// GathererHub; anything else is Other.
			if (buildingInstance.GetComponent<Factory>())
				buildingType = BlueprintBuildingType.Factory;
			else if (buildingInstance.GetComponent<Farm>())
				buildingType = BlueprintBuildingType.Farm;
			else if (buildingInstance.GetComponent<Warehouse>())
				buildingType = BlueprintBuildingType.Warehouse;
			else if (buildingInstance.GetComponent<GathererHub>())
				buildingType = BlueprintBuildingType.Gatherer;
			else
				buildingType = BlueprintBuildingType.Other;

			this.position = position;
			direction = buildingInstance.rotation;
			prefabIdentifier = SavegamePrefabIdentifier.Create(typeof(Building), buildingInstance.prefab.name);
		}

		public void SetModules(List<Module> modulesInstances, List<Vector3> modulesPositions)
		{
			if (modulesDatas == null)
				modulesDatas = new List<BlueprintModuleData>();

			// SetModules replaces earlier entries instead of appending, and it expects
			// modulesPositions to be at least as long as modulesInstances.
			modulesDatas.Clear();
			for (int i = 0; i < modulesInstances.Count; i++)
			{
				Module instance = modulesInstances[i];
				var moduleData = new BlueprintModuleData();

				// A module is saved by its own building's prefab name and rotation, with the type
				// key typeof(Building).
				moduleData.prefabIdentifier = SavegamePrefabIdentifier.Create(typeof(Building), instance.building.prefab.name);
				moduleData.position = modulesPositions[i];
				moduleData.direction = instance.building.rotation;
				modulesDatas.Add(moduleData);
			}
		}
	}

	[System.Serializable]
	public class BlueprintModuleData
	{
		public SavegamePrefabIdentifier prefabIdentifier;

		public SerializableVector3 position;

		public Direction direction;
	}
}
