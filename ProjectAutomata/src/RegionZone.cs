/*
 * Records the buildings a player has in one zone of a region and what the AI failed to build
 * there, and tracks the zone's daily production and consumption per product. Buildings enter
 * through Add and the warehouse, gatherer and producer adders. These subscribe to demolish and
 * owner-change events so that CleanUp removes the buildings again. RememberCouldNotBuild fills a
 * cache of prefab, warehouse and hub combinations that CanBuild and CanBuildModule consult, and it
 * sets the flag that NeedsMoreSpace returns. The nested savegame collections store buildings by
 * GUID and prefabs by asset name. After loading, AfterSavegameLoad restores event subscriptions
 * and rebuilds the production tracker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
	// Keeps track of buildings in a certain zone of a region.
	[SavegameSpecialSerialized()]
	public class RegionZone : IProductionTracker
	{
		/// <summary>
		/// Carries no savegame attribute; AfterSavegameLoad rebuilds its totals from the gatherer
		/// and producer lists.
		/// </summary>
		public RegionZoneProductionTracker productionTracker { get; } = new RegionZoneProductionTracker();
		
		/// <summary>
		/// Identifies one failed build: the prefab plus the warehouse and hub it was tried with,
		/// either of which may be null.
		/// </summary>
		public struct CantBuildKey : IEquatable<CantBuildKey>
		{
			public Building prefab;
			public Warehouse warehouse;
			public ModuleOwner hub;
			
			public CantBuildKey( Building prefab, Warehouse warehouse, ModuleOwner hub )
			{
				this.prefab = prefab;
				this.warehouse = warehouse;
				this.hub = hub;
			}

			public bool Equals( CantBuildKey other )
			{
				return prefab == other.prefab && warehouse == other.warehouse && hub == other.hub;
			}

			public override bool Equals( object obj )
			{
				return obj is CantBuildKey other && Equals( other );
			}

			/// <summary>
			/// Combines instance IDs with the multiply-by-31 step and skips a null warehouse or
			/// hub. For example, a prefab with ID 5 and no warehouse or hub hashes to 17 * 31 + 5 =
			/// 532. The prefab must not be null, since its ID is always read.
			/// </summary>
			public override int GetHashCode()
			{
				var hashCode = 17;
				hashCode = hashCode * 31 + prefab.GetInstanceID();
				if (warehouse != null)
				{
					hashCode = hashCode * 31 + warehouse.GetInstanceID();
				}
				if (hub != null)
				{
					hashCode = hashCode * 31 + hub.GetInstanceID();
				}

				return hashCode;
			}
		}

		[SavegameSpecialSerialized()]
		public class CantBuildKeySavegameHashSet : SavegameHashSet<CantBuildKey>
		{
			/// <summary>
			/// Writes the prefab by asset name and the warehouse and hub through GuidMapper.
			/// DeserializeElement reads them back in this same order.
			/// </summary>
			public override void SerializeElement( BinaryWriter writer, CantBuildKey element ) 
			{
				writer.Write( element.prefab.name );
				GuidMapper.instance.Write( writer, element.warehouse );
				GuidMapper.instance.Write( writer, element.hub );
			}

			public override bool DeserializeElement( BinaryReader reader, out CantBuildKey key )
			{
				key = new CantBuildKey(
					GameData.instance.GetAsset<Building>( reader ),
					GuidMapper.instance.Read<Warehouse>( reader ),
					GuidMapper.instance.Read<ModuleOwner>( reader )
				);

				// A key whose prefab asset cannot be resolved reports failure.
				return key.prefab != null;
			}
		}
		
		[SavegameSpecialSerialized()]
		public class BuildingSavegameHashSet : SavegameHashSet<Building>
		{
			public override void SerializeElement( BinaryWriter writer, Building element ) 
			{
				GuidMapper.instance.Write( writer, element );
			}

			/// <summary>
			/// Success is whatever GuidMapper.TryRead reports for the stored building reference.
			/// </summary>
			public override bool DeserializeElement( BinaryReader reader, out Building building )
			{
				return GuidMapper.instance.TryRead( reader, out building );
			}
		}

		[SavegameSpecialSerialized()]
		public class BuildingIntSavegameDictionary : SavegameDictionary<Building, int>
		{
			/// <summary>
			/// Stores the prefab by name together with its cached value, which is a squared
			/// distance recorded by Add or CleanUp.
			/// </summary>
			protected override void SerializeKeyValue( BinaryWriter writer, KeyValuePair<Building, int> kvp ) 
			{
				var building = kvp.Key;
				var radius = kvp.Value;
				writer.Write( building.name );
				writer.Write( radius );
			}

			protected override bool DeserializeKeyValue( BinaryReader reader, out KeyValuePair<Building, int> kvp )
			{
				var building = GameData.instance.GetAsset<Building>( reader );
				var radius = reader.ReadInt32();
				kvp = new KeyValuePair<Building, int>( building, radius );
				// The Building is converted to bool for the success flag, which is false when
				// GetAsset found nothing.
				return building;
			}
		}

		[SavegameSerialized()]
		private Region _region;

		/// <summary>
		/// Tile the zone is measured from; Tile.DistanceSq against it produces the placement hints.
		/// </summary>
		[SavegameSerialized()]
		private int _center;

		/// <summary>
		/// Set by RememberCouldNotBuild and cleared whenever a building is added.
		/// </summary>
		[SavegameSerialized()] 
		private bool _needsMoreSpace = false; 

		[SavegameSerialized()]
		private BuildingSavegameHashSet _buildings = new BuildingSavegameHashSet();

		/// <summary>
		/// Failed-build keys. ClearCantBuildCache is the only method here that empties the set.
		/// </summary>
		[SavegameSerialized()]
		private CantBuildKeySavegameHashSet _cantBuild = new CantBuildKeySavegameHashSet();

		/// <summary>
		/// Maps each prefab with an enabled min-radius placement hint to a squared distance from
		/// center. Unlike the neighbouring fields, it carries no SavegameSerialized attribute.
		/// </summary>
		private BuildingIntSavegameDictionary _placementMinRadiusCache = new BuildingIntSavegameDictionary();

		[SavegameSerialized()]
		private List<Warehouse> _warehouses = new List<Warehouse>();

		[SavegameSerialized()]
		private List<RecipeUser> _gatherers = new List<RecipeUser>();

		[SavegameSerialized()]
		private List<RecipeUser> _producers = new List<RecipeUser>();

		public RegionZone() 
		{
		}

		public RegionZone( Region region, int center ) 
		{
			_region = region;
			_center = center;
		}

		public Region region
		{
			get { return _region; }
		}

		public int center
		{
			get { return _center; }
		}

		public ReadOnlyList<Warehouse> warehouses
		{
			get { return new ReadOnlyList<Warehouse>( _warehouses ); }
		}

		public ReadOnlyList<RecipeUser> gatherers
		{
			get { return new ReadOnlyList<RecipeUser>( _gatherers ); }
		}

		public ReadOnlyList<RecipeUser> producers
		{
			get { return new ReadOnlyList<RecipeUser>( _producers ); }
		}

		/// <summary>
		/// Last entry of the warehouse list, or null when the list is empty. CanBuild and
		/// RememberCouldNotBuild substitute it when a recipe-user prefab is given no warehouse.
		/// </summary>
		public Warehouse lastWarehouse
		{
			get { return _warehouses.Count > 0 ? _warehouses[ _warehouses.Count - 1 ] : null; }
		}

		/// <summary>
		/// Each typed adder records the component and then registers its building through Add.
		/// </summary>
		public void AddWarehouse( Warehouse warehouse )
		{
			_warehouses.Add( warehouse );
			Add( warehouse.building );
		}

		public void AddGatherer( RecipeUser gatherer )
		{
			_gatherers.Add( gatherer );
			Add( gatherer.building );
		}
		
		/// <summary>
		/// Returns 0 when no hinted building of this prefab has been recorded.
		/// </summary>
		public int GetMinDistanceFromZoneCenterAiHint( Building prefab )
		{
			return _placementMinRadiusCache.TryGetValue( prefab, out var value ) ? value : 0;
		}
		
		public void AddProducer( RecipeUser producer )
		{
			_producers.Add( producer );
			Add( producer.building );
		}
		
		public void Add( Building building )
		{
			_buildings.Add( building );
			building.onDemolish += OnBuildingDemolished;
			building.onOwnerChanged += OnBuildingOwnerChanged;
			
			// A successful placement clears the flag left by RememberCouldNotBuild.
			_needsMoreSpace = false;
			AiPlacementHint placementHint = building.GetComponent<AiPlacementHint>();
			if ( placementHint != null && placementHint.enableMinRadius )
			{
				var distance = Tile.DistanceSq( building.tile, center );
				// The cache keeps the latest building's value, not the smallest. Buildings of one
				// prefab at squared distances 9 then 4 leave 4; at 4 then 9 they leave 9.
				_placementMinRadiusCache[ building.prefab ] = (int) distance;
			}
		}

		private void OnBuildingDemolished( Building building, IActor demolisher, IActor buildingOwner )
		{
			CleanUp( building );
		}

		private void OnBuildingOwnerChanged( IActorOwned obj, IActor oldOwner, IActor newOwner ) 
		{
			CleanUp( obj as Building );
		}

		/// <summary>
		/// Reverses Add: unsubscribes, drops the building and its warehouse, and removes its recipe
		/// user from both lists, since it may be in either.
		/// </summary>
		private void CleanUp( Building building )
		{
			building.onDemolish -= OnBuildingDemolished;
			building.onOwnerChanged -= OnBuildingOwnerChanged;
			_buildings.Remove( building );
			var warehouse = building.GetComponent<Warehouse>();
			if ( warehouse != null )
			{
				_warehouses.Remove( warehouse );
			}

			if ( building.recipeUser != null )
			{
				_gatherers.Remove( building.recipeUser );
				_producers.Remove( building.recipeUser );
			}
			
			// An existing hint for the prefab is overwritten with the departing building's
			// distance. Prefabs without an entry stay absent.
			if ( _placementMinRadiusCache.ContainsKey( building.prefab ) )
			{
				var distance = Tile.DistanceSq( building.tile, center );
				_placementMinRadiusCache[ building.prefab ] = (int) distance;
			}
		}

		public bool Contains( Building building )
		{
			return _buildings.Contains(building);
		}

		/// <summary>
		/// For recipe-user prefabs with no warehouse, the key uses lastWarehouse, so the failure is
		/// tied to the current latest warehouse. Once another warehouse is added, CanBuild builds a
		/// different key and allows the attempt again. needsMoreSpace overwrites the zone flag
		/// rather than accumulating.
		/// </summary>
		public void RememberCouldNotBuild( Building prefab, Warehouse warehouse, ModuleOwner hub, bool needsMoreSpace )
		{
			if ( prefab.recipeUser != null && warehouse == null )
			{
				warehouse = lastWarehouse;
			}

			var key = new CantBuildKey( prefab, warehouse, hub );
			_cantBuild.Add( key );
			_needsMoreSpace = needsMoreSpace;
		}

		/// <summary>
		/// Builds its key the same way as RememberCouldNotBuild, so the lastWarehouse substitution
		/// matches on both sides and lookups hit.
		/// </summary>
		public bool CanBuild( Building prefab, Warehouse warehouse = null, ModuleOwner hub = null )
		{
			if ( prefab.recipeUser != null && warehouse == null )
			{
				warehouse = lastWarehouse;
			}

			var key = new CantBuildKey( prefab, warehouse, hub );
			return !_cantBuild.Contains( key );
		}

		/// <summary>
		/// Collects module owners whose building uses moduleOwnerPrefab, gatherers before
		/// producers. Returns the first owner that accepts modules and has no recorded failure for
		/// its module prefab with itself as hub.
		/// </summary>
		public bool CanBuildModule( Building moduleOwnerPrefab, Warehouse warehouse, out ModuleOwner moduleOwner )
		{
			List<ModuleOwner> moduleOwners = ListPool<ModuleOwner>.Get();
			foreach ( RecipeUser gatherer in _gatherers )
			{
				if ( gatherer.building.prefab == moduleOwnerPrefab )
				{
					var gathererOwnerComp = gatherer.building.moduleOwner;
					if ( gathererOwnerComp != null )
					{
						moduleOwners.Add( gathererOwnerComp );
					}
				}
			}

			foreach ( RecipeUser producer in _producers )
			{
				if ( producer.building.prefab == moduleOwnerPrefab )
				{
					var ownerComp = producer.building.moduleOwner;
					if ( ownerComp != null )
					{
						moduleOwners.Add( ownerComp );
					}
				}
			}

			var result = CanBuildModule( moduleOwners, out moduleOwner );
			ListPool<ModuleOwner>.Return( moduleOwners );
			return result;
		}
		
		/// <summary>
		/// On false, moduleOwner holds the last owner examined, or null when the list is empty, so
		/// callers should rely on the return value.
		/// </summary>
		private bool CanBuildModule( List<ModuleOwner> moduleOwners, out ModuleOwner moduleOwner ) 
		{
			moduleOwner = null;
			for ( int i = 0; i < moduleOwners.Count; i++ )
			{
				moduleOwner = moduleOwners[ i ];
				if ( moduleOwner.canBuildModules )
				{
					if ( CanBuild( moduleOwner.modulePrefab, null, moduleOwner ) )
					{
						return true;
					}
				}
			}

			return false;
		}

		public void ClearCantBuildCache()
		{
			_cantBuild.Clear();
		}

		public bool NeedsMoreSpace()
		{
			return _needsMoreSpace;
		}

		public float GetDailyProduction(ProductDefinition product)
		{
			return productionTracker.GetDailyProduction(product);
		}

		public float GetDailyConsumption(ProductDefinition product)
		{
			return productionTracker.GetDailyConsumption(product);
		}

		public float GetDailyNetProduction(ProductDefinition product)
		{
			return productionTracker.GetDailyNetProduction(product);
		}

		/// <summary>
		/// Buildings are copied first because CleanUp(building) removes entries from _buildings,
		/// which would break enumeration of the set.
		/// </summary>
		public void CleanUp() 
		{
			var buildingCache = ListPool<Building>.Get();
			foreach ( var building in _buildings )
			{
				buildingCache.Add( building );
			}

			foreach (var building in buildingCache)
			{
				CleanUp(building);
			}
			
			ListPool<Building>.Return( buildingCache );
		}

		public void AfterSavegameLoad()
		{
			foreach (var building in _buildings)
			{
				// Demolish and owner-change handlers are re-subscribed after loading.
				building.onDemolish += OnBuildingDemolished;
				building.onOwnerChanged += OnBuildingOwnerChanged;
			}

			// Tracker totals are not stored; they are rebuilt from the restored gatherer and
			// producer lists.
			productionTracker.RestoreAfterSavegameLoad(this);
		}
	}

	/// <summary>
	/// Keeps per-product daily rates for one zone. Each rate is a recipe amount divided by the
	/// recipe's game days, scaled by how many instances run it. Recipe users without a module owner
	/// count once. A module owner's recipe is added once per module by OnBuiltModuleInZone, and
	/// removing the owner subtracts moduleCount copies at once.
	/// </summary>
	public class RegionZoneProductionTracker : IProductionTracker
	{
		/// <summary>
		/// Number of decimal places that rates are rounded to after every update.
		/// </summary>
		private const int ROUNDING_DIGITS = 3;

		private enum RecipeUpdateType
		{
			RECIPE_ADDED,
			RECIPE_REMOVED
		}

		private Dictionary<ProductDefinition, float> _dailyProduction = new Dictionary<ProductDefinition, float>();
		private Dictionary<ProductDefinition, float> _dailyConsumption = new Dictionary<ProductDefinition, float>();

		public void OnBuiltInZone(Building building)
		{
			var recipeUser = building.recipeUser;
			if (recipeUser != null)
			{
				OnBuiltRecipeUserInZone(recipeUser);
			}
			else if (building.module != null)
			{
				OnBuiltModuleInZone(building.module);
			}
		}

		/// <summary>
		/// A module owner's own recipe is not added here, because its modules add it one each. The
		/// subscriptions are made either way, so removal and recipe changes are still tracked.
		/// </summary>
		private void OnBuiltRecipeUserInZone(RecipeUser recipeUser)
		{
			if (recipeUser.currentRecipe != null && recipeUser.building.moduleOwner == null)
			{
				AddRecipe(recipeUser.currentRecipe);
			}
			recipeUser.building.onDemolish += OnRecipeUserDemolished;
			recipeUser.building.onOwnerChanged += OnRecipeUserOwnerChanged;
			recipeUser.onRecipeChanged.AddListener(OnRecipeUserRecipeChanged);
		}

		/// <summary>
		/// Adds the owner's current recipe once for this module and watches only the module's
		/// demolition.
		/// </summary>
		private void OnBuiltModuleInZone(Module module)
		{
			if (module.moduleOwner.building.recipeUser)
			{
				var recipe = module.moduleOwner.building.recipeUser.currentRecipe;
				if (recipe != null)
				{
					AddRecipe(recipe);
				}
				module.building.onDemolish += OnModuleDemolished;
			}
		}

		private void OnRecipeUserDemolished(Building building, IActor demolisher, IActor owner)
		{
			OnRecipeUserDemolishedOrChangedOwner(building);
		}

		private void OnRecipeUserOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
		{
			OnRecipeUserDemolishedOrChangedOwner(obj as Building);
		}

		/// <summary>
		/// Removes moduleCount copies of the recipe for a module owner, or one copy otherwise,
		/// matching what the built handlers added.
		/// </summary>
		private void OnRecipeUserDemolishedOrChangedOwner(Building building)
		{
			building.onDemolish -= OnRecipeUserDemolished;
			building.onOwnerChanged -= OnRecipeUserOwnerChanged;
			var recipeUser = building.recipeUser;
			recipeUser.onRecipeChanged.RemoveListener(OnRecipeUserRecipeChanged);
			var moduleOwner = building.moduleOwner;
			var finalCount = (moduleOwner != null) ? moduleOwner.moduleCount : 1;
			RemoveRecipe(recipeUser.currentRecipe, finalCount);
		}

		/// <summary>
		/// Example: an owner with 3 modules that switches recipe subtracts 3 copies of the old
		/// recipe and adds 3 copies of the new one.
		/// </summary>
		private void OnRecipeUserRecipeChanged(RecipeUser recipeUser, Recipe oldRecipe, Recipe newRecipe)
		{
			var moduleOwner = recipeUser.building.moduleOwner;
			var finalCount = (moduleOwner != null) ? moduleOwner.moduleCount : 1;
			RemoveRecipe(oldRecipe, finalCount);
			AddRecipe(newRecipe, finalCount);
		}

		private void OnModuleDemolished(Building building, IActor demolisher, IActor owner)
		{
			building.onDemolish -= OnModuleDemolished;
			RemoveRecipe(building.module.moduleOwner.currentRecipe);
		}

		private void AddRecipe(Recipe recipe, int count = 1)
		{
			UpdateRecipe(recipe, count, RecipeUpdateType.RECIPE_ADDED);
		}

		private void RemoveRecipe(Recipe recipe, int count = 1)
		{
			UpdateRecipe(recipe, count, RecipeUpdateType.RECIPE_REMOVED);
		}

		/// <summary>
		/// Example: adding a recipe whose ingredient amount is 4 over 2 game days, with count 3,
		/// raises that product's consumption by 3 * 4 / 2 = 6 per day. Removing it with the same
		/// count brings the rate back to 0.
		/// </summary>
		private void UpdateRecipe(Recipe recipe, int count, RecipeUpdateType updateType) 
		{
			foreach (var ingredient in recipe.ingredients)
			{
				var key = ingredient.definition;

				if (!_dailyConsumption.TryGetValue(key, out var previousValue))
				{
					previousValue = 0;
				}
				var finalMultiplier = (updateType == RecipeUpdateType.RECIPE_ADDED) ? 1 : -1;
				var newValue = previousValue + (finalMultiplier*count*ingredient.amount / recipe.gameDays);

				// Rounding plus the Approximately test make such an add-then-remove delete the
				// entry rather than leave a tiny float residue, so the dictionaries keep only
				// nonzero rates.
				newValue = (float)Math.Round(newValue, ROUNDING_DIGITS);

				if (Mathf.Approximately(newValue, 0))
					_dailyConsumption.Remove(key);
				else
					_dailyConsumption[key] = newValue;
			}

			foreach (var product in recipe.result)
			{
				var key = product.definition;
				
				if (!_dailyProduction.TryGetValue(key, out var previousValue))
				{
					previousValue = 0;
				}
				var finalMultiplier = (updateType == RecipeUpdateType.RECIPE_ADDED) ? 1 : -1;
				var newValue = previousValue + (finalMultiplier*count*product.amount / recipe.gameDays);

				newValue = (float)Math.Round(newValue, ROUNDING_DIGITS);

				if (Mathf.Approximately(newValue, 0))
					_dailyProduction.Remove(key);
				else
					_dailyProduction[key] = newValue;
			}
		}

		/// <summary>
		/// Products with no entry report 0, so their net production is 0 as well.
		/// </summary>
		public float GetDailyProduction(ProductDefinition product)
		{
			return _dailyProduction.TryGetValue(product, out var value) ? value : 0;
		}

		public float GetDailyConsumption(ProductDefinition product)
		{
			return _dailyConsumption.TryGetValue(product, out var value) ? value : 0;
		}

		public float GetDailyNetProduction(ProductDefinition product)
		{
			return GetDailyProduction(product) - GetDailyConsumption(product);
		}

		public void RestoreAfterSavegameLoad(RegionZone zone)
		{
			RestoreRecipeUsers(zone.gatherers);
			RestoreRecipeUsers(zone.producers);
		}

		/// <summary>
		/// Replays the built handlers for each recipe user and each of its modules, restoring
		/// totals and subscriptions the same way OnBuiltInZone would.
		/// </summary>
		private void RestoreRecipeUsers(ReadOnlyList<RecipeUser> recipeUsers)
		{
			foreach (var recipeUser in recipeUsers)
			{
				OnBuiltRecipeUserInZone(recipeUser);

				var moduleOwner = recipeUser.building.moduleOwner;
				if (moduleOwner != null)
				{
					foreach (var module in moduleOwner.modules)
					{
						OnBuiltModuleInZone(module);
					}
				}
			}
		}
	}
}
