/*
 * Holds one AI player's behaviour-tree brain data: the goals being pursued and the goals put on
 * hold, both saved with the savegame. Initialize binds the player and subscribes to its region
 * events. It also stores itself in the tree's "state" variable. Dispose unsubscribes. Gaining any
 * region releases every held goal. Losing a region drops, from both lists, the goals whose
 * destination building lies in it. Lookups match goals by product and destination rather than by
 * the goal object itself.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace ProjectAutomata
{
	public class BehaviourTreeAiPlayerBrainState : AiPlayerBrainState
	{
		[SavegameSerialized]
		private List<AiProductGoal> _productGoals = new List<AiProductGoal>();
		[SavegameSerialized]
		private List<AiProductGoal> _productGoalsOnHold = new List<AiProductGoal>();

		public AiPlayer player { get; private set; }
		public BehaviorTree tree { get; private set; }
		
		public ReadOnlyList<AiProductGoal> productGoals => new ReadOnlyList<AiProductGoal>(_productGoals);
		public ReadOnlyList<AiProductGoal> productGoalsOnHold => new ReadOnlyList<AiProductGoal>(_productGoalsOnHold);

		public AiPlayerPersonality personality => player.personality;


		public override void Initialize(
			AiPlayer player,
			AiPlayerBrain brainImpl,
			bool isLoadedFromSavegame = false
		)
		{
			base.Initialize(player, brainImpl, isLoadedFromSavegame);
			this.player = player;
			this.player.regionAdded += OnRegionAdded;
			this.player.regionRemoved += OnRegionRemoved;
			// The brain's TakeTurn and Tick read this tree, so Initialize must run before either
			// of them.
			this.tree = player.GetComponent<BehaviorTree>();
			
			this.tree.SetVariableValue("state", this);
		}

		public override void Dispose()
		{
			player.regionAdded -= OnRegionAdded;
			player.regionRemoved -= OnRegionRemoved;
			base.Dispose();
		}

		private void OnRegionAdded(Region region)
		{
			// Every held goal is released, not only the ones tied to the new region.
			ResumeAllProductGoals();
		}

		private void OnRegionRemoved(Region region)
		{
			RemoveRegionProductGoals(region);
		}

		private void RemoveRegionProductGoals(Region region)
		{
			RemoveRegionProductGoals(region, _productGoals);
			RemoveRegionProductGoals(region, _productGoalsOnHold);
		}

		private void RemoveRegionProductGoals(Region region, List<AiProductGoal> goals)
		{
			// The loop runs backwards so that RemoveAt does not shift entries that have not been
			// checked yet.
			for (int i = goals.Count - 1; i >= 0; i--)
			{
				if (goals[i].destination.building.region == region)
					goals.RemoveAt(i);
			}
		}

		public void AddProductGoal(AiProductGoal productGoal)
		{
			_productGoals.Add(productGoal);
		}
		
		/// <summary>
		/// The goal is removed from both lists because it may sit in either. A goal in neither list
		/// leaves both unchanged.
		/// </summary>
		public void RemoveProductGoal(AiProductGoal productGoal)
		{
			_productGoals.Remove(productGoal);
			_productGoalsOnHold.Remove(productGoal);
		}

		public bool IsPursuingProductGoal(
			ProductDefinition product, 
			BuildingLogistics destination
		)
		{
			var index = FindIndex(_productGoals, product, destination);
			return index >= 0;
		}

		/// <summary>
		/// The goal is added to the held list even if it was not being pursued. Calling this twice
		/// with the same goal adds it to the held list twice.
		/// </summary>
		public void PutProductGoalOnHold(AiProductGoal productGoal)
		{
			_productGoals.Remove(productGoal);
			_productGoalsOnHold.Add(productGoal);
		}

		public void ResumeAllProductGoals()
		{
			// Held goals are discarded, not moved back to the pursued list.
			_productGoalsOnHold.Clear();
		}

		public bool IsProductGoalOnHold(
			ProductDefinition product, 
			BuildingLogistics destination
		)
		{
			var index = FindIndex(_productGoalsOnHold, product, destination);
			return index >= 0;
		}

		public bool IsProductGoalPursuedOrOnHold(
			ProductDefinition product, 
			BuildingLogistics destination
		)
		{
			return 
				IsPursuingProductGoal(product, destination) || 
				IsProductGoalOnHold(product, destination);
		}

		private int FindIndex(
			List<AiProductGoal> productGoals, 
			ProductDefinition product, 
			BuildingLogistics destination
		)
		{
			// A linear scan returns the index of the first goal whose product and destination both
			// match, or -1. The Is... methods turn -1 into false.
			for (int i = 0; i < productGoals.Count; i++)
			{
				var productGoal = productGoals[i];
				if (productGoal.product == product && productGoal.destination == destination)
					return i;
			}
			return -1;
		}
	}
}
