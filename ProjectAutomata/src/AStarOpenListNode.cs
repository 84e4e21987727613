/*
 * Holds one A* open-list entry: a tile index, the approachedFrom value, the indexing method, and
 * the heuristic and path costs. Each setter recomputes the field it feeds: nodeIndex is packed by
 * AStarPathfinder.PackNodeIndex from tile, approachedFrom and indexing method, and cost is
 * heuristic plus path. priority hands cost to the priority queue.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class AStarOpenListNode : IPriorityQueueValue<int>
	{
		public int tileIndex;
		public NodeIndexingMethod indexingMethod;
		public ulong nodeIndex;
		public int costHeuristic;
		public int costPath;
		public int cost;
		/// <summary>
		/// Stays -1 until SetApproachedFrom runs; nodeIndex keeps 0 until some index setter is
		/// called.
		/// </summary>
		public int approachedFrom = -1;
		public AStarOpenListNode owner;

		public void SetTileIndex(int tileIndex)
		{
			this.tileIndex = tileIndex;
			RecalcNodeIndex();
		}
		
		public void SetApproachedFrom(int approachedFrom)
		{
			this.approachedFrom = approachedFrom;
			RecalcNodeIndex();
		}

		public void SetIndexingMethod(NodeIndexingMethod indexingMethod)
		{
			this.indexingMethod = indexingMethod;
			RecalcNodeIndex();
		}

		public void SetCostHeuristic(int costHeuristic)
		{
			this.costHeuristic = costHeuristic;
			RecalcCost();
		}

		public void SetCostPath(int costPath)
		{
			this.costPath = costPath;
			RecalcCost();
		}

		public void RecalcNodeIndex()
		{
			nodeIndex = AStarPathfinder.PackNodeIndex(tileIndex, approachedFrom, indexingMethod);
		}

		public void RecalcCost()
		{
			cost = costHeuristic + costPath;
		}

		public int index { get; set; }

		public int priority => cost;

		public int enqueueIndex { get; set; }
	}
}
