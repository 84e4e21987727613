/*
 * Holds the event entries of the scenario editor's events option; BuildScenarioParameters keeps
 * those marked selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public class ScenarioOptionEventData
	{
		public List<ScenarioEventsListViewUI.ScenarioEventEntry> events = new List<ScenarioEventsListViewUI.ScenarioEventEntry>();
	}
}
