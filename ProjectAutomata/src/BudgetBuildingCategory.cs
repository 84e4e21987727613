/*
 * Editor-created asset that pairs a building data category with an icon and an order index for the
 * budget panel.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/BudgetBuildingCategory")]
	public class BudgetBuildingCategory : ScriptableObject {
		[GameDataObjectProperty(typeof(DataCategory), groupName = "buildingCategories")]
		public DataCategory category;
		public SVGAsset icon;
		public int orderIndex;
	}
}
