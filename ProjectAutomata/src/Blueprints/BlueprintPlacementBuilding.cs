/*
 * Represents one building or module of a blueprint while it is being placed. It spawns a temporary
 * visualization of the prefab, validates the tile under it, and tints the visualization with the
 * valid or invalid material. Place then creates the real building and charges its cost. The first
 * constructor handles top-level buildings and, for module owners with a tech-tree user, measures
 * the tech-adjusted module limit. The second handles modules, and their validation depends on the
 * owner placer's result and registeredModulesCount. Owners therefore need to be validated and
 * placed before their modules.
 */
using System.Collections.Generic;
using BuildModes;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints
{
	public class BlueprintPlacementBuilding
	{
		private readonly Building _prefab;

		private readonly bool _isModule;

		private readonly BlueprintPlacementBuilding _moduleOwnerPlacer;

		private Renderer[] _renderers;

		private BuildingPlacementValidator _validator;

		private BuildingVisuals _visuals;

		private GameObject _visualizationInstance;

		private Material _validMaterial;

		private Material _invalidMaterial;

		public bool blockedBecauseMissingTech = false;
		/// <summary>
		/// Increased by each harvester or field module of this owner whose validation passes, and
		/// compared against maxModuleCount; it is only ever increased here.
		/// </summary>
		public int registeredModulesCount;


		private Direction _direction;

		private PlacementContext _placementContext = new ProjectAutomata.PlacementContext();

		private List<int> _affectedTiles = new List<int>();

		private double _cost;

		private BuildingValidationResponse _placementAllowed = BuildingValidationResponse.CANNOT_PLACE;

		private List<BlueprintModuleData> _modulesToPlace;

		private Building _placedInstance;

		/// <summary>
		/// Stays at 5 unless the tech-tree measurement in the owner constructor replaces it.
		/// </summary>
		private int _maxModuleCount = 5;

		private bool _isHarvester = false;
		private bool _isField = false;

		private Vector3 _baseLocalPos;

		public Building prefab => _prefab;

		public GameObject visualizationInstance => _visualizationInstance;

		public BuildingValidationResponse placementAllowed => _placementAllowed;

		public double cost => _cost;

		public bool isModule => _isModule;

		public int maxModuleCount => _maxModuleCount;

		public Building placedInstance => _placedInstance;

		public Vector3 baseLocalPos => _baseLocalPos;

		public BlueprintPlacementBuilding(BlueprintBuildingData buildingData, GameObject gameObjectForTechTreeEffects)
		{
			_isHarvester = false;
			_isField = false;
			_baseLocalPos = buildingData.position;
			_direction = buildingData.direction;
			_prefab = (Building)buildingData.prefabIdentifier.GetPrefab();
			_modulesToPlace = buildingData.modulesDatas;
			if (_prefab.moduleOwner)
			{
				TechTreeUser techTreeUser = _prefab.GetComponent<TechTreeUser>();
				if (techTreeUser)
				{
					// A throwaway ModuleOwner is given the prefab's values so that unlock effects
					// can adjust maxModuleCount, which is read back before the component is
					// destroyed.
					ModuleOwner moduleOwner =
						gameObjectForTechTreeEffects.GetOrAddComponent<ModuleOwner>();
					moduleOwner.modulePrefab = _prefab.moduleOwner.modulePrefab;
					moduleOwner.maxModuleCount = _prefab.moduleOwner.maxModuleCount;
					techTreeUser.TryApplyingUnlockEffects(gameObjectForTechTreeEffects, Player.activeActor.techTree);
					_maxModuleCount = moduleOwner.maxModuleCount;
					Object.Destroy(moduleOwner);
				}
			}

			Initialize();
		}

		public BlueprintPlacementBuilding(BlueprintModuleData moduleData,
			BlueprintPlacementBuilding moduleOwnerPlacer)
		{
			_baseLocalPos = moduleData.position;
			_moduleOwnerPlacer = moduleOwnerPlacer;
			_isModule = true;
			_direction = moduleData.direction;
			_prefab = (Building)moduleData.prefabIdentifier.GetPrefab();
			// Harvester and field modules skip the building-unlock check and count toward the
			// owner's module limit.
			_isHarvester = _prefab.GetComponent<Harvester>() != null;
			_isField = _prefab.GetComponent<Field>() != null;
			// A module is validated with the owner prefab's initial recipe in its placement
			// context.
			if (moduleOwnerPlacer.prefab.recipeUser)
				_placementContext.recipe = moduleOwnerPlacer.prefab.recipeUser.initialRecipe;

			Initialize();
		}

		public void ValidatePlacement()
		{
			blockedBecauseMissingTech = false;
			// The tile comes from where the visualization currently stands, so callers move it
			// before validating.
			int tile = Tile.GetIndex(_visualizationInstance.transform.position);
			_affectedTiles.Clear();
			_prefab.topology.GetAffectedTiles(tile, _direction, _affectedTiles);
			// An invalid owner makes the module invalid without marking it as blocked by missing
			// tech.
			if (_isModule && _moduleOwnerPlacer.placementAllowed == BuildingValidationResponse.CANNOT_PLACE)
			{
				_placementAllowed = BuildingValidationResponse.CANNOT_PLACE;
			}
			else
			{
				bool isModuleAndUsesTechTreeChecking = false;
				if(_isModule)
					isModuleAndUsesTechTreeChecking = _isHarvester || _isField;

				// Hitting the owner's module limit is also reported as missing tech; for example,
				// with a maximum of 5 and 5 registered, any further module is blocked.
				if ((_isModule && _moduleOwnerPlacer.registeredModulesCount >= _moduleOwnerPlacer.maxModuleCount) || (!isModuleAndUsesTechTreeChecking && !Player.activeActor.techTree.IsBuildingUnlocked(_prefab)))
				{
					blockedBecauseMissingTech = true;
					_placementAllowed = BuildingValidationResponse.CANNOT_PLACE;
				}
				else
				{
					_placementAllowed = _validator.ValidatePlacement(_prefab, Player.activeActor, _placementContext, tile,
						_direction, _affectedTiles);
				}

				// One is added to the owner's count each time validation passes for a harvester or
				// field module.
				if (placementAllowed != BuildingValidationResponse.CANNOT_PLACE && _isModule)
				{
					if (_isHarvester || _isField)
						_moduleOwnerPlacer.registeredModulesCount++;
				}
			}


			for (int i = 0; i < _renderers.Length; i++)
			{
				Renderer renderer = _renderers[i];
				if (_placementAllowed != BuildingValidationResponse.CANNOT_PLACE)
					renderer.sharedMaterial = _validMaterial;
				else
					renderer.sharedMaterial = _invalidMaterial;
			}

			// Cost is recomputed for the current tile on every validation.
			_cost = _prefab.GetCostForActor(Player.activeActor, tile);
		}

		public void Place()
		{
			ValidatePlacement();
			if (_placementAllowed == BuildingValidationResponse.CANNOT_PLACE)
				return;

			Int2 coordinates = Tile.GetCoordinates(_visualizationInstance.transform.position);
			// The real building is created at the tile coordinates under the visualization, with
			// the previewed direction.
			Building building = Building.Create(_prefab, coordinates.x, coordinates.y, _direction, Player.activeActor);
			if (_isModule)
			{
				Building ownerBuilding = _moduleOwnerPlacer.placedInstance;
				if (ownerBuilding == null)
				{
					// Without a placed owner the error is logged, but the module building has
					// already been created and is still charged below.
					UnityEngine.Debug.LogError("You need to place owner first, then module!");
				}
				else
				{
					ownerBuilding.moduleOwner.OnBuildingCreatedInContext(building);
					ownerBuilding.outline.OnBuildingCreatedInContext(building);
				}
			}

			if (CachedManagerBehaviour<AnalyticsManager>.instance)
			{
				CachedManagerBehaviour<AnalyticsManager>.instance.BuidingConstructed(building);

				if (building.category.IsInCategory(CachedManagerBehaviour<AnalyticsManager>.instance
					    .carFacilityCategory))
					CachedManagerBehaviour<AnalyticsManager>.instance.CarFactoryConstructed(building);
			}

			// The cost from the last validation is sent from the player to the state under the
			// building-construction category.
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), _cost,
				ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory, building.transform.position);
			
			Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (x, y) => x.OnBuilt(y));
			var data = new GameActionPerformedEvent(new BuildingPlacedGameAction(building, _affectedTiles),
				Player.activeActor);
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(data);
			// Stored last; module placers read it as their owner through placedInstance.
			_placedInstance = building;
		}

		public void Rotate(int rotationDirection, Vector3 newWorldPos)
		{
			// Keeps the visualization's current height and changes only x and z.
			newWorldPos.y = visualizationInstance.transform.position.y;
			_visualizationInstance.transform.position = newWorldPos;
			// Directions run from 0 to 3 and wrap: 3 + 1 gives 4, which becomes 0, and 0 - 1 gives
			// -1, which becomes 3.
			int rot = (int) _direction + rotationDirection;
			if (rot < 0)
				rot = 3;
			if (rot > 3)
				rot = 0;
			_direction = (Direction) (byte) rot;
			_visualizationInstance.transform.rotation = Tile.GetRotation((byte) _direction);
		}

		private void Initialize()
		{
			_validMaterial = BlueprintPlaceMode.instance.validObjectMaterial;
			_invalidMaterial = BlueprintPlaceMode.instance.invalidObjectMaterial;
			_visualizationInstance =
				Building.CreateTemporaryVisualization(_prefab, _direction, _validMaterial);
			TileHighlight tileHighlight = _visualizationInstance.GetComponentInChildren<TileHighlight>();
			// The tile highlight is removed from the temporary visualization.
			if ((bool) tileHighlight)
				Object.Destroy(tileHighlight);
			_renderers = _visualizationInstance.GetComponentsInChildren<Renderer>();
			BuildingVisuals visuals = _visualizationInstance.GetComponentInChildren<BuildingVisuals>();
			_visuals = visuals;
			_validator = _visualizationInstance.GetComponentInChildren<BuildingPlacementValidator>();
			// Before any position is known, an initial cost is taken with tile -1;
			// ValidatePlacement replaces it.
			_cost = _prefab.GetCostForActor(Player.activeActor, -1);
		

		}
	}
}
