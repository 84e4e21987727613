/*
 * Asset holding the name, colour, icon and BudgetEntryType used to describe one budget entry. It
 * is created from the asset menu.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/TotalSalesEntryInfo")]
	public class TotalSalesEntryInfo : ScriptableObject
	{
		public string entryName;

		public Color color;

		public SVGAsset icon;

		public BudgetEntryType entryType;
	}
}
