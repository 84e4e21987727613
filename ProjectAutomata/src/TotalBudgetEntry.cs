/*
 * Editor-created asset for one total budget line: money bill category, name, color, icon, expense
 * flag, order and the group it belongs to.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/TotalBudgetEntry")]
	public class TotalBudgetEntry : ScriptableObject
	{
		public string entryName;
		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		public MoneyBillCategory category;
		public Color color;
		public SVGAsset icon;
		public bool isExpense;
		public int orderIndex;
		public TotalBudgetCategoryInfo parent;
	}
}
