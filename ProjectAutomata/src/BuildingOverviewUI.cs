/*
 * Lists the buildings a player can pick from, split into category groups and optionally sorted by
 * distance to a context building. SetModels creates one group per model, orders the groups by
 * uiOrder, fills them and selects the first one. After that, Update refreshes every group at most
 * once per updateFrequency seconds of unscaled time. Each refresh filters the building manager's
 * list by ownership, category, tags and logistics, and appends contract and event targets when the
 * group asks for them. The result goes to the group, which reuses pooled BuildingViewModel
 * objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  public class BuildingOverviewUI : MonoBehaviour
  {
    public class BuildingSelectionCategoryGroupViewModel
    {
      /// <summary>
      /// Shared by every group; it is set just before sorting so the static comparison delegate
      /// knows which building to measure from.
      /// </summary>
      private static Building _comparisonContext;

      public List<BuildingViewModel> buildings { get; } = new List<BuildingViewModel>();
      public BuildingSelectionCategoryGroup model { get; set; }
      public string name => model?.groupName;
      public int uiOrder => model.uiOrder;
      public DataCategory[] categories => model?.categories;
      public BuildingTag[] tags => model?.tags;
      public bool ownedByPlayerOnly => model?.ownedByPlayerOnly ?? false;
      public bool includeContractDestinations => model?.includeContractDestinations ?? false;
      public bool includeEventDestinations => model?.includeEventDestinations ?? false;
      public int buildingCount => buildings.Count;
      public bool isSelected { get; set; }
      public SVGImporter.SVGAsset icon => model?.icon;
      public bool canBeSelected => buildingCount > 0;

      static Comparison<Building> _distanceToContextComparison = CompareDistanceToContext;

      static int CompareDistanceToContext(Building x, Building y)
      {
        // Smaller distances sort first, since subtracting the two integer distances gives the sign
        // the sort needs.
        return GetDistance(x, _comparisonContext) - GetDistance(y, _comparisonContext);
      }

      /// <summary>
      /// Prefers a distance evaluator on the first building, then one on the second, and only
      /// otherwise rounds the straight tile distance.
      /// </summary>
      public static int GetDistance(Building building, Building otherBuilding)
      {
        var tileIndex = Tile.GetIndex(building.transform.position);
        var otherTileIndex = Tile.GetIndex(otherBuilding.transform.position);
        var evaluator = building.GetComponent<IBuildingDistanceEvaluator>();
        if (evaluator != null)
        {
          return evaluator.GetDistanceTo(otherTileIndex);
        }
        var otherEvaluator = otherBuilding.GetComponent<IBuildingDistanceEvaluator>();
        if (otherEvaluator != null)
        {
          return otherEvaluator.GetDistanceTo(tileIndex);
        }
        return Mathf.RoundToInt(Tile.Distance(tileIndex, otherTileIndex));
      }

      ObjectPool<BuildingViewModel> _buildingPool = new ObjectPool<BuildingViewModel>(() => new BuildingViewModel(), null, null);

      public void UpdateBuildings(List<Building> filteredBuildings, Building context)
      {
        if (context)
        {
          _comparisonContext = context;
          filteredBuildings.Sort(_distanceToContextComparison);
        }
        // Surplus view models are returned to the pool from the end, so the list shrinks to
        // exactly the filtered count before reuse.
        for (var i = buildings.Count - 1; i >= filteredBuildings.Count; i--)
        {
          _buildingPool.Return(buildings[i]);
          buildings.RemoveAt(i);
        }
        // Existing entries are reused in place and only missing ones are taken from the pool; each
        // entry is rebound to the building at its position.
        for (var i = 0; i < filteredBuildings.Count; i++)
        {
          var filteredBuilding = filteredBuildings[i];
          BuildingViewModel vm;
          if (i < buildings.Count)
          {
            vm = buildings[i];
          }
          else
          {
            vm = _buildingPool.Get();
            buildings.Add(vm);
          }
          vm.building = filteredBuilding;
          if (context)
            vm.distanceToContext = GetDistance(filteredBuilding, context);
        }
      }
    }

    public class BuildingViewModel
    {
      public Building building { get; set; }
      public string buildingName => building?.buildingName;
      public SVGImporter.SVGAsset buildingIcon => building?.svgIcon;
      public string settlementName => building?.settlement?.settlementName;
      public int distanceToContext { get; set; }
      /// <summary>
      /// Zero or negative distances count as having no distance to show.
      /// </summary>
      public bool distanceToContextValid => distanceToContext > 0;
    }

    public float updateFrequency = 0.1f;

    public List<BuildingSelectionCategoryGroupViewModel> groups { get; } = new List<BuildingSelectionCategoryGroupViewModel>();
    public BuildingSelectionCategoryGroupViewModel selectedGroup { get; private set; }
    public List<BuildingViewModel> buildings => selectedGroup?.buildings;

    public List<Func<Building, bool>> customFilters { get; } = new List<Func<Building, bool>>();

    public bool hasBuildings => buildings?.Count > 0;

    public Building contextBuilding { get; set; }
    public ProductDefinition productOutputFilter { get; set; }

    private float _nextUpdateTime;

    void OnEnable()
    {
      // Forces a refresh on the first Update after enabling.
      _nextUpdateTime = 0f;
    }

    public void SetModels(List<BuildingSelectionCategoryGroup> models)
    {
      groups.Clear();
      foreach (var model in models)
      {
        CreateGroupForModel(model);
      }
      groups.Sort((x,y) => x.uiOrder.CompareTo(y.uiOrder));
      UpdateAllGroups();
      // SelectGroup refuses groups without buildings, so an empty first group leaves nothing
      // selected.
      if (groups.Count > 0)
      {
        SelectGroup(groups[0]);
      }
    }

    private void CreateGroupForModel(BuildingSelectionCategoryGroup model)
    {
      var group = new BuildingSelectionCategoryGroupViewModel { model = model };
      groups.Add(group);
    }

    public void LookAtBuilding(Building building)
    {
      ManagerBehaviour<CameraManager>.instance.LookAt(building, LookAtMovementType.IMMEDIATE);
    }

    public void SelectGroup(BuildingSelectionCategoryGroupViewModel groupToSelect)
    {
      // Empty groups cannot be selected, and the call then leaves the previous selection in place.
      if (!groupToSelect.canBeSelected) return;
      foreach (var group in groups)
      {
        group.isSelected = group == groupToSelect;
      }
      selectedGroup = groupToSelect;
    }

    void Update()
    {
      // Unscaled time keeps the refresh running while the game's time scale is zero.
      if (Time.unscaledTime > _nextUpdateTime)
      {
        _nextUpdateTime = Time.unscaledTime + updateFrequency;
        UpdateAllGroups();
      }
    }

    public void UpdateAllGroups()
    {
      foreach (var group in groups)
      {
        UpdateGroup(group);
      }
    }

    public void UpdateGroup(BuildingSelectionCategoryGroupViewModel group)
    {
      // The list comes from a pool and is returned at the end, after the group has copied the
      // buildings into its own view models.
      var filteredBuildings = ListPool<Building>.Get();
      var buildingList = ManagerBehaviour<BuildingManager>.instance.buildingsList;
      foreach (var building in buildingList)
      {
        if (FilterBuilding(group, building))
        {
          filteredBuildings.Add(building);
        }
      }

      // Contract and event targets are added after filtering, so they skip the ownership, category
      // and logistics checks; only the product filter decides which of them are included.
      if (group.includeContractDestinations)
      {
        var contracts = Player.activeActor.Get<IContractsAgent>().activeContracts;
        foreach (var contract in contracts)
        {
          if (contract.product == productOutputFilter)
          {
            filteredBuildings.Add(contract.target.building);
          }
        }
      }

      if (group.includeEventDestinations)
      {
        var worldEvents = Player.activeActor.worldEvents.GetActiveDynamicEvents();
        foreach (var worldEvent in worldEvents)
        {
          var eventBuilding = worldEvent.targetBuilding;
          if (worldEvent.NeededProductAmount(productOutputFilter) > 0 && eventBuilding)
          {
            filteredBuildings.Add(eventBuilding);
          }
        }
      }

      group.UpdateBuildings(filteredBuildings, contextBuilding);

      ListPool<Building>.Return(filteredBuildings);
    }

    private bool FilterBuilding(BuildingSelectionCategoryGroupViewModel group, Building building)
    {
      // The owner check runs first, then group membership, then the checks shared with outside
      // callers.
      if (group.ownedByPlayerOnly && !building.buildingOwner.Equals(Player.activeActor))
      {
        return false;
      }
      if (!BuildingBelongsToGroup(building, group))
      {
        return false;
      }

      return FilterBuilding(building);
    }

    /// <summary>
    /// Rejects the context building itself, buildings without logistics, ones the active player
    /// cannot access, ones that do not accept the product filter when one is set, and any that fail
    /// a custom filter.
    /// </summary>
    public bool FilterBuilding(Building building)
    {
      if (building == contextBuilding)
      {
        return false;
      }

      var logistics = building.logistics;
      if (!logistics)
      {
        return false;
      }

      if (!logistics.CanAccess(Player.activeActor))
      {
        return false;
      }

      if (productOutputFilter && !logistics.Accepts(Player.activeActor, productOutputFilter))
      {
        return false;
      }

      foreach (var f in customFilters)
      {
        if (!f(building)) { return false; }
      }
      return true;
    }

    private bool BuildingBelongsToGroup(Building building, BuildingSelectionCategoryGroupViewModel group)
    {
      if (!building.category)
        return false;

      // A building must match at least one group category, so with no categories set no building
      // matches.
      var matchesCategory = false;
      if (group.categories != null)
      {
        foreach (var c in group.categories)
        {
          if (building.category.IsInCategory(c))
          {
            matchesCategory = true;
            break;
          }
        }
      }

      // An empty or missing tag list accepts every building; otherwise any one tag is enough.
      var matchesTag = group.tags == null || group.tags.Length == 0;
      if (group.tags != null)
      {
        foreach (var t in group.tags)
        {
          if (building.HasTag(t))
          {
            matchesTag = true;
          }
        }
      }
      return matchesCategory && matchesTag;
    }
  }
}
