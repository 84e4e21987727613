/*
 * Holds the format strings for a scenario category; ScenarioConstraint uses uiDescriptionFormat as
 * its default description text.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	[CreateAssetMenu(menuName = "Rise of Industry/Scenarios/Objective Category")]
	[SavegameGameDataObject(gameDataType = "objectiveCategories")]
	public class ScenarioCategory : DataCategory
	{
		[Header("Scenario Category")]
		public string uiStatusFormat;
		public string uiDescriptionFormat;
		public string objectiveMeasure;

		public override string ToString()
		{
			return "Scenario Objective Category " + categoryName;
		}
	}
}
