/*
 * Draws budget history as line graphs, one UIGraph per entry type, from the entry collections it
 * is given. SetBudgetEntries moves its event subscriptions to the new entries and redraws;
 * SetDataPediod redraws when the period length changes, and enabling or disabling an entry redraws
 * too. Each redraw rebuilds a map from drawn line ids to entries, which LineHovered uses to mark
 * the hovered entry and place a tooltip, and which entry hover changes use to highlight a line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class BudgetGraphViewModel : MonoBehaviour
	{
		/// <summary>
		/// Filled in Awake from graphInfo; two infos with the same entry type make Dictionary.Add
		/// throw.
		/// </summary>
		private Dictionary<BudgetViewModelEntry.EntryType, UIGraph> _graphs = new Dictionary<BudgetViewModelEntry.EntryType, UIGraph>();
		private List<BudgetVMEntryCollection> _collections;
		/// <summary>
		/// Maps the ids returned by UIGraph.DrawData to their entries; cleared and refilled by
		/// every UpdateGraph.
		/// </summary>
		private Dictionary<string, BudgetViewModelEntry> _entryMap = new Dictionary<string, BudgetViewModelEntry>();
		public RectTransform _tooltipParent;

		public GraphInfo[] graphInfo;

		/// <summary>
		/// Default window used until SetDataPediod supplies a period of a different length.
		/// </summary>
		private GamePeriod _gamePeriod = new GamePeriod(0, 3, 0);
		private BudgetViewModelEntry _hoveredEntry;

		[Serializable]
		public class GraphInfo
		{
			public UIGraph graph;
			public BudgetViewModelEntry.EntryType entryType;
		}

		private void Awake()
		{
			foreach (var info in graphInfo)
			{
				_graphs.Add(info.entryType, info.graph);
			}
		}

		public void SetBudgetEntries(List<BudgetVMEntryCollection> budgetVMEntryCollections)
		{
			// Unsubscribes from the previous entries first, so replaced entries no longer trigger
			// redraws or hover changes here.
			if (_collections != null)
			{
				foreach (var bvem in _collections)
				{
					foreach (var entry in bvem.entries)
					{
						entry.OnEnabledChanged -= BudgeEntryStatusChanged;
						entry.OnHoverChanged -= BudgetHoverChanged;
					}
				}
			}
			
			_collections = budgetVMEntryCollections;
			
			if (_collections != null)
			{
				foreach (var bvem in _collections)
				{
					foreach (var entry in bvem.entries)
					{
						entry.OnEnabledChanged += BudgeEntryStatusChanged;
						entry.OnHoverChanged += BudgetHoverChanged;
					}
				}
			}
			
			UpdateGraph();
		}

		public void SetDataPediod(GamePeriod period)
		{
			// Compares lengths in days only, so a different period of the same length does not
			// redraw.
			if (_gamePeriod.CountDays() != period.CountDays())
			{
				_gamePeriod = period;
				UpdateGraph();
			}
		}

		public void LineHovered(string id, Vector2 closestPoint)
		{
			SimpleTooltip.CloseTooltip();

			if (_hoveredEntry != null)
			{
				_hoveredEntry.hovered = false;
			}
			
			// TryGetValue leaves _hoveredEntry null when the id is unknown, such as the empty id
			// sent when no line is hovered, so the old entry stays unhovered and no tooltip opens.
			if (_entryMap.TryGetValue(id, out _hoveredEntry))
			{
				_hoveredEntry.hovered = true;
				var graph = _graphs[_hoveredEntry.entryType];
				// Places the tooltip anchor at the graph point and opens the tooltip 100 units
				// above it, showing the entry's value at that point.
				_tooltipParent.localPosition = graph.TransformPoint(closestPoint);
				SimpleTooltip.OpenTooltip(_hoveredEntry.FormatData(closestPoint.y), _tooltipParent, Vector3.up * 100);
			}
		}
		
		public void UpdateGraph()
		{
			if (_collections != null)
			{
				// The horizontal range runs from today minus the period to today, both as day
				// counts.
				var startDate = ManagerBehaviour<TimeManager>.instance.today - _gamePeriod;
				var endDate = ManagerBehaviour<TimeManager>.instance.today;

				_entryMap.Clear();
				
				foreach (var graphPair in _graphs)
				{
					var graph = graphPair.Value;
					// Points of enabled entries of this type only; Distinct drops repeated points,
					// and the list is used just to find the highest value.
					var graphData = _collections.SelectMany(bvme => bvme.entries).Where(en => en.entryType == graphPair.Key)
						.SelectMany(entr => entr.enabled ? entr.historicalData : new List<Vector2>()).Distinct().ToList();
					
					graph.ClearAllData();
					var maxPoint = graphData.Count > 0 ? graphData.Max(el => el.y) : 0;
					// With no points, or no value above zero, the graph is hidden instead of
					// drawn.
					if (maxPoint > 0)
					{
						graphPair.Value.gameObject.SetActive(true);
						graph.verticalRange = new RangedFloat(0, maxPoint);
						graph.horizontalRange = new RangedFloat(startDate.CountDays(), endDate.CountDays());
						
						graph.InitializeGraph();
						foreach (var c in _collections)
						{
							foreach (var item in c.entries)
							{
								if (item.entryType == graphPair.Key && item.enabled && item.historicalData.Count > 0)
								{
									// The id returned by DrawData keys the entry, so later hover
									// lookups in either direction go through this map.
									_entryMap.Add(graph.DrawData(item.historicalData, item.color, true, item.hovered), item);
								}
							}
						}
					}
					else
					{
						// The Currency graph stays visible even when empty; graphs of other types
						// are hidden.
						if (graphPair.Key != BudgetViewModelEntry.EntryType.Currency)
						{
							graphPair.Value.gameObject.SetActive(false);
						}
					}
				}
			}
		}

		private void BudgetHoverChanged(BudgetViewModelEntry entry, bool hover)
		{
			UIGraph graph = null;
			// Does nothing before anything is drawn or for entries without data; on hover it
			// searches the map for the entry's line id, and passes an empty id to clear the
			// highlight.
			if (_entryMap.Count > 0 && _graphs.TryGetValue(entry.entryType, out graph) && entry.historicalData.Count > 0)
			{
				graph.HoverLine(hover ? _entryMap.FirstOrDefault(kv => kv.Value.Equals(entry)).Key : "");
			}
		}

		private void BudgeEntryStatusChanged(BudgetViewModelEntry entry, bool enabled)
		{
			// Any enable change redraws every graph, so ranges and lines follow the visible
			// entries.
			UpdateGraph();
		}
	}
}
