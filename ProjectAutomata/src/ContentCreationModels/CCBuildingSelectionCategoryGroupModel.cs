/*
 * Copies a building selection category group definition onto its scriptable object and turns the
 * category names into resolved DataCategory assets.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(BuildingSelectionCategoryGroup))]
	public class CCBuildingSelectionCategoryGroupModel : CCSingleSOModel<BuildingSelectionCategoryGroup>
	{
		/// <summary>
		/// Defaults to true, so a definition that leaves this field out still sets
		/// ownedByPlayerOnly on the object.
		/// </summary>
		public bool ownedByPlayerOnly = true;
		public string groupName;
		public int uiOrder;
		public string[] categories;
		public bool includeContractDestinations;
		public bool isManualDestinationGroup;
		/// <summary>
		/// routeType is read from JSON but not copied in LoadData.
		/// </summary>
		public string routeType;

		public override void LoadData()
		{
			obj.groupName = groupName;
			obj.uiOrder = uiOrder;
			// The resolved categories are collected into a new array with ToArray.
			obj.categories = ContentCreationUtil.ResolveGameDataAssets<DataCategory>(categories).ToArray();
			obj.ownedByPlayerOnly = ownedByPlayerOnly;
			obj.includeContractDestinations = includeContractDestinations;
			obj.isManualDestinationGroup = isManualDestinationGroup;
		}
	}
}
