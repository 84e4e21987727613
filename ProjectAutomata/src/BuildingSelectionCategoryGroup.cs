/*
 * Unity-creatable asset that describes one group in a building-selection list. It holds data only:
 * a name, a sort order, categories, tags, destination-inclusion flags and an icon.
 */
using UnityEngine;
namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Building Selection Category Group", menuName = "Rise of Industry/Building Selection Category Group")]
	public class BuildingSelectionCategoryGroup : ScriptableObject
	{
		public string groupName;

		public int uiOrder;

		[GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
		public DataCategory[] categories;

		[GameDataObjectProperty(typeof(BuildingTag))]
		public BuildingTag[] tags;

		public bool includeContractDestinations;

		public bool includeEventDestinations;

		/// <summary>
		/// New assets start with this flag set to true.
		/// </summary>
		public bool ownedByPlayerOnly = true;

		public bool isManualDestinationGroup;

		public ThemedSVGAsset icon;
	}
}
