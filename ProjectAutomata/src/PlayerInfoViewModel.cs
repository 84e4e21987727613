/*
 * View model for an actor's info card: HQ location, permit count, main tech tree, top products,
 * cashflow and owned-building counts, mostly read through the actor's statistics agent. Setting
 * actor fetches that agent, drops the cached company-shares model and rebuilds one building-count
 * entry per configured PlayerOwnedBuildingInfo. Without a statistics agent, the stats properties
 * return zero, null, an empty string or white. AI actors can also have their initiative toggled
 * and can be deleted.
 */
namespace ProjectAutomata
{
	using System;
	using SVGImporter;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class PlayerInfoViewModel : ActorInfoViewModel
	{
		/// <summary>
		/// Configured tags to count; mapped to ownedBuildingInfoViewModels whenever actor changes.
		/// </summary>
		public PlayerOwnedBuildingInfo[] ownedBuildingInfo;

		/// <summary>
		/// Indexed by the statistics agent's cashflow value, so both arrays need an entry per
		/// value, in enum order.
		/// </summary>
		public List<string> cashflowLabels;

		public Color[] cashflowColors;

		private IStatisticsAgent _stats;

		private CompanySharesViewModel _companySharesViewModel;

		public Building hq
		{
			get
			{
				// Non-player actors have no HQ, which makes hqBuilt false and hqRegion empty.
				IPlayer player = this.actor as IPlayer;
				if (player == null)
				{
					return null;
				}
				return player.hq;
			}
		}

		public bool hqBuilt
		{
			get
			{
				return this.hq != null;
			}
		}

		public string hqRegion
		{
			get
			{
				if (!this.hqBuilt)
				{
					return string.Empty;
				}
				return this.hq.settlement.settlementName;
			}
		}

		public int regionCount
		{
			get
			{
				IStatisticsAgent stats = this._stats;
				if (stats == null)
				{
					return 0;
				}
				return stats.ownedPermits.Count;
			}
		}

		public string mainTechTree
		{
			get
			{
				IStatisticsAgent stats = this._stats;
				if (stats == null)
				{
					return null;
				}
				return stats.mainTechTree.techTreeName;
			}
		}

		public List<Product> topProduction
		{
			get
			{
				IStatisticsAgent stats = this._stats;
				if (stats == null)
				{
					return null;
				}
				return stats.topProduction;
			}
		}

		public List<Product> topSales
		{
			get
			{
				IStatisticsAgent stats = this._stats;
				if (stats == null)
				{
					return null;
				}
				return stats.topSales;
			}
		}

		public string cashflow
		{
			get
			{
				// Private builds show this month's exact income, counted from day 1 to day 30,
				// instead of a label.
				if (GameVersion.Get().releaseType == GameVersion.ReleaseType.PRIVATE)
				{
					int year = ManagerBehaviour<TimeManager>.instance.today.Year;
					int month = ManagerBehaviour<TimeManager>.instance.today.Month;
					return Currency.ToString(this.actor.money.GetIncome(new GameDate(year, month, 1), new GameDate(year, month, 30), null), CurrencyFormat.AUTO, null);
				}
				if (this._stats == null)
				{
					return string.Empty;
				}
				return this.cashflowLabels[(int)this._stats.cashflow];
			}
		}

		public Color cashflowColor
		{
			get
			{
				if (this._stats == null)
				{
					return Color.white;
				}
				return this.cashflowColors[(int)this._stats.cashflow];
			}
		}

		public bool canSetInitiative
		{
			get
			{
				return this.actor is AiPlayer;
			}
		}

		public bool hasInitiative
		{
			get
			{
				AiPlayer aiPlayer = this.actor as AiPlayer;
				return aiPlayer != null && aiPlayer.hasInitiative;
			}
		}

		public CompanySharesViewModel companySharesViewModel
		{
			get
			{
				if (this.actor == null)
				{
					return null;
				}
				CompanySharesViewModel result;
				// Created once and cached; the cache is cleared when actor changes so it is
				// rebuilt for the new actor.
				if ((result = this._companySharesViewModel) == null)
				{
					result = (this._companySharesViewModel = new CompanySharesViewModel(this.actor));
				}
				return result;
			}
		}

		public void FocusOnHQ()
		{
			if (this.hq != null)
			{
				ManagerBehaviour<CameraManager>.instance.LookAt(this.hq, LookAtMovementType.ANIMATED, 1f);
			}
		}

		private void OnActorChanged(IActor actor)
		{
			// The agent is fetched once per actor change and cached for all the stats properties.
			this._stats = ((actor != null) ? actor.Get<IStatisticsAgent>() : null);
			this._companySharesViewModel = null;
			// Entries are rebuilt; without stats the list stays empty.
			this.ownedBuildingInfoViewModels.Clear();
			if (this._stats == null)
			{
				return;
			}
			for (int i = 0; i < this.ownedBuildingInfo.Length; i++)
			{
				PlayerOwnedBuildingInfo playerOwnedBuildingInfo = this.ownedBuildingInfo[i];
				this.ownedBuildingInfoViewModels.Add(new PlayerInfoViewModel.PlayerOwnedBuildingInfoViewModel(this._stats, playerOwnedBuildingInfo.name, playerOwnedBuildingInfo.icon, playerOwnedBuildingInfo.tag));
			}
		}

		public override IActor actor
		{
			get
			{
				return base.actor;
			}
			set
			{
				// Reassigning the same actor does nothing, so the caches are kept.
				if (base.actor == value)
				{
					return;
				}
				base.actor = value;
				this.OnActorChanged(value);
			}
		}

		public override bool canBeDeleted
		{
			get
			{
				// Only AI actors can be deleted from the card.
				return this.actor is AiPlayer;
			}
		}

		public List<PlayerInfoViewModel.PlayerOwnedBuildingInfoViewModel> ownedBuildingInfoViewModels { get; } = new List<PlayerInfoViewModel.PlayerOwnedBuildingInfoViewModel>();

		public void ToggleInitiative()
		{
			AiPlayer aiPlayer = this.actor as AiPlayer;
			if (aiPlayer == null)
			{
				return;
			}
			aiPlayer.hasInitiative = !aiPlayer.hasInitiative;
		}

		public class PlayerOwnedBuildingInfoViewModel
		{
			public IStatisticsAgent stats { get; }
			public string name { get; }
			public SVGAsset icon { get; }
			public BuildingTag tag { get; }
			public int count
			{
				get
				{
					// Computed on each read, so the count follows building changes without
					// rebuilding the entry.
					return this.stats.CountBuildingsWithTag(this.tag);
				}
			}

			public PlayerOwnedBuildingInfoViewModel(IStatisticsAgent stats, string name, SVGAsset icon, BuildingTag tag)
			{
				this.stats = stats;
				this.name = name;
				this.icon = icon;
				this.tag = tag;
			}
		}
	}
}
