/*
 * Maps building-placement restriction data onto restriction assets, with one model per restriction
 * type, each tagged with the entity type it builds. A shared generic base fills validationError in
 * LoadData. Models with extra data extend that override, while models with no fields of their own
 * use the base override unchanged, so their assets receive only the message.
 */
using System.Runtime.CompilerServices;
using ProjectAutomata;
using Newtonsoft.Json;
using UnityEngine;


namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof (AdjacentToNetworkRestriction))]
    public class CCAdjacentToNetworkRestrictionModel : CCBuildingPlacementRestrictionModelBase<AdjacentToNetworkRestriction>
    {
      public string networkName;

      public override void LoadData()
      {
        // Calling the base first keeps validationError filled in; dropping this call would leave
        // the message unset on the asset while networkName still arrives.
        base.LoadData();
        // The network name is copied as a plain string and is not resolved to an asset, unlike the
        // resource in the harvester model.
        this.obj.networkName = this.networkName;
      }
    }
}

namespace ProjectAutomata.ContentCreationModels
{
    /// <summary>
    /// Copies the editor-side validation message onto the restriction asset; subclasses call this
    /// first and then set their own fields.
    /// </summary>
    public class CCBuildingPlacementRestrictionModelBase<T> : CCSingleSOModel<T> where T : BuildingPlacementRestriction
    {
      /// <summary>
      /// Copied straight to the asset, so a missing value in the data becomes null there.
      /// </summary>
      public string validationError;

      public override void LoadData()
      {
        this.obj.validationError = this.validationError;
      }
    }
}

namespace ProjectAutomata.ContentCreationModels
{
    /// <summary>
    /// With no fields and no override, LoadData is the base one, so only validationError is set on
    /// the asset.
    /// </summary>
    [ContentCreationModel(entityType = typeof (CanAffordRestriction))]
    public class CCCanAffordRestrictionModel : CCBuildingPlacementRestrictionModelBase<CanAffordRestriction>
    {
    }
}

namespace ProjectAutomata.ContentCreationModels
{
    /// <summary>
    /// These fields are not copied in LoadData here, so only validationError reaches the asset.
    /// </summary>
    [ContentCreationModel(entityType = typeof (CanBuildAtExRestriction))]
    public class CCCanBuildAtExRestrictionModel : CCBuildingPlacementRestrictionModelBase<CanBuildAtExRestriction>
    {
      public int minimumWaterDepth;
      public bool validateConnectionTiles = true;
      public bool validateAffectedTilesWithNoTag = true;
      public string waterTag = "Water";
    }
}

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof (CanBuildAtRestriction))]
    public class CCCanBuildAtRestrictionModel : CCBuildingPlacementRestrictionModelBase<CanBuildAtRestriction>
    {
    }
}

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof (ConnectedToNetworkRestriction))]
    public class CCConnectedToNetworkRestrictionModel : CCBuildingPlacementRestrictionModelBase<ConnectedToNetworkRestriction>
    {
      public string networkName;

      public override void LoadData()
      {
        base.LoadData();
        // Same copy as the adjacent-network model; the two differ only in which restriction type
        // they fill.
        this.obj.networkName = this.networkName;
      }
    }
}

namespace ProjectAutomata.ContentCreationModels
{
    /// <summary>
    /// Like the can-afford model, this adds nothing to the base copy.
    /// </summary>
    [ContentCreationModel(entityType = typeof (HarvestedResourceWithinRange))]
    public class CCHarvestedResourceWithinRangeModel : CCBuildingPlacementRestrictionModelBase<HarvestedResourceWithinRange>
    {
    }
}

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof (HarvesterCloseToResource))]
    public class CCHarvesterCloseToResourceRestrictionModel : CCBuildingPlacementRestrictionModelBase<HarvesterCloseToResource>
    {
      public string resource;

      public override void LoadData()
      {
        base.LoadData();
        // The resource is stored by name and resolved to its asset when loading.
        this.obj.resource = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(this.resource);
      }
    }
}
