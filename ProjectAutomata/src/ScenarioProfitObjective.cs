/*
 * Scenario objective that is completed when the human player's total assets, headquarters assets
 * plus money balance, reach targetMoney. The total is cached in Data when the world becomes ready,
 * at each day end and after a building is placed. Status and progress read that cache, while the
 * score computes the total fresh.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Scenarios/Objectives/Money")]
	public class ScenarioProfitObjective : ScenarioObjective<ScenarioProfitObjective.Data>, IWorldReadyListener
	{
		public Data defaultData;
		public int maxScoreReward;

		private void CacheTotalAssets()
		{
			data.cachedTotalAssets = CalculateTotalAssets();
		}
		private double CalculateTotalAssets()
		{
			var human = Player.humanPlayer;
			// A player with no headquarters counts it as 0.
			var hqMoney = human.hq?.GetComponent<Headquarters>().totalAssets ?? 0f;
			
			return hqMoney + ManagerBehaviour<MoneyManager>.instance.GetBalance(human.Get<IMoneyAgent>());
		}
		private double GetTotalAssets()
		{
			return data?.cachedTotalAssets ?? 0;
		}
		
		public override int CalculateScore()
		{
			// The ratio is not clamped. For example, against a target of 100,000 with a
			// maxScoreReward of 20, assets of 75,000 give 15 and assets of 150,000 give 30.
			return (int)Math.Round(CalculateTotalAssets() / data.targetMoney * maxScoreReward);
		}
		public override string GetStatus()
		{
			return string.Format(base.GetStatus(), GetTotalAssets(), data.targetMoney);
		}

		public override bool pollingEnabled => true;
		public override bool PollCompletedOnDayEnd(GameDate today)
		{
			CacheTotalAssets();
			return GetTotalAssets() >= data.targetMoney;
		}
		public override bool CheckCompleted(object action)
		{
			// Only building placement triggers a check; any other action returns false without
			// refreshing the cache.
			if(!(action is BuildingPlacedGameAction))
				return false;
			
			CacheTotalAssets();
			return GetTotalAssets() >= data.targetMoney;
		}

		public override float GetProgress()
		{
			return Mathf.Clamp01((float) (GetTotalAssets() / data.targetMoney));
		}

		public override string GetDescription(Data data)
		{
			return string.Format(base.GetDescription(data), data.targetMoney);
		}

		public override IScenarioObjectiveData CreateData()
		{
			return defaultData.Copy();
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			CacheTotalAssets();
		}
		
		[Serializable, SavegameSpecialSerialized]
		public class Data : EmptyData
		{
			[SavegameSerialized] public double targetMoney;
			/// <summary>
			/// It is not marked SavegameSerialized, so it is recomputed rather than restored, and
			/// OnWorldBecameReady refills it.
			/// </summary>
			[NonSerialized] public double cachedTotalAssets;
			
			public Data() {}
			public Data(double targetMoney)
			{
				this.targetMoney = targetMoney;
			}

			public Data Copy()
			{
				return (Data)MemberwiseClone();
			}
		}
	}
}
