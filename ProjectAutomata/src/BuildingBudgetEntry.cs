/*
 * Editor-created asset describing one building budget line: name, icon, graph color, the entry
 * type that picks its graph, and a list of analysis item definitions.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/BuildingBudgetEntry")]
	public class BuildingBudgetEntry : ScriptableObject
	{
		public string entryName;
		public SVGAsset icon;
		public Color color;
		public BudgetViewModelEntry.EntryType entryType;
		[GameDataObjectProperty(typeof(AnalysisItemDefinition))] public List<AnalysisItemDefinition> analysisItems;
	}
}
