/*
 * Keeps the help conditions that may still fire, shows one help entry at a time and records
 * dismissals. On world ready it reads the help option and loads all condition assets, or only the
 * critical category's. It keeps those CanShow accepts and subscribes them to the event dispatcher.
 * Showing a new entry closes the current one, which dismisses it for this game and queues its
 * conditions for Update to unsubscribe. Per-game dismissals go into the savegame; global ones are
 * PlayerPrefs keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class HelpManager : ManagerBehaviour<HelpManager>, IWorldReadyListener
	{
		[GameDataObjectProperty(typeof(HelpCategory))]
		public HelpCategory criticalCategory;

		[GameDataObjectProperty(typeof(HelpInfo))]
		public HelpInfo aiControlledBuilding;

		private HelpType initializedHelpTypeOption;

		public HelpInfo activeInfo { get; private set; }

		public HelpInfo lastInfo { get; private set; }

		public event Action<HelpInfo, Dictionary<string, object>> onInfoShownEvent;

		public event Action onInfoHideEvent;

		public float LastHelpUnscaledTime { get; private set; }

		/// <summary>
		/// The handler is removed before it is added, so repeated world loads never register it
		/// twice. Help is forced off when the difficulty disables spawned help, and then the lists
		/// are rebuilt.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			GameOptions.GameOptionsApplied -= OnGameOptionsApplied;
			GameOptions.GameOptionsApplied += OnGameOptionsApplied;

			if (!ManagerBehaviour<GameParametersManager>.instance.difficulty.spawnHelp)
			{
				GameOptions.helpType = HelpType.None;
			}

			Initialize();
		}

		private void Initialize()
		{
			// Stored so OnGameOptionsApplied rebuilds only when the help option actually changes.
			initializedHelpTypeOption = GameOptions.helpType;

			// Must run before active is cleared, since it walks active to unsubscribe.
			UnsubscribeAll();

			active.Clear();
			allConditions.Clear();

			if (initializedHelpTypeOption == HelpType.None)
			{
				return;
			}

			// Critical loads only assets under criticalCategory; every other non-None value loads
			// all help conditions.
			if (GameOptions.helpType == HelpType.Critical)
			{
				GameData.instance.GetAssets(criticalCategory, this.allConditions);
			}
			else
			{
				GameData.instance.GetAssets(this.allConditions);
			}

			// CanShow filters by module, an active tutorial and both kinds of dismissal. A game
			// started while a tutorial runs therefore subscribes nothing until the next
			// Initialize.
			this.active.AddRange(this.allConditions.Where(this.CanShow));

			foreach (HelpCondition condition in this.active)
			{
				condition.SubscribeToEvents(ManagerBehaviour<EventDispatcher>.instance);
			}
		}

		private void UnsubscribeAll()
		{
			// Skipped when the dispatcher no longer exists, for example during teardown.
			if (ManagerBehaviour<EventDispatcher>.instance)
			{
				foreach (HelpCondition condition in this.active)
				{
					condition.UnsubscribeFromEvents(ManagerBehaviour<EventDispatcher>.instance);
				}
			}
		}

		private void OnGameOptionsApplied()
		{
			if (this.initializedHelpTypeOption != GameOptions.helpType)
			{
				this.Initialize();
			}
		}

		public bool CanShow(HelpCondition condition)
		{
			if (CachedManagerBehaviour<GameModuleRepository>.instance && !Utils.ArrayContains(condition.modules, CachedManagerBehaviour<GameModuleRepository>.instance.currentModule))
			{
				return false;
			}

			return this.CanShow(condition.info);
		}

		public bool CanShow(HelpInfo info)
		{
			if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
			{
				return false;
			}

			if (this.dismissed.Contains(info))
			{
				return false;
			}

			// A key exists only after DismissGlobal, so global dismissals survive across games.
			if (PlayerPrefs.HasKey(this.GetInfoKey(info)))
			{
				return false;
			}

			return true;
		}

		public string GetInfoKey(HelpInfo info)
		{
			return "Dismissed_" + info.guid;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.UnsubscribeAll();
			GameOptions.GameOptionsApplied -= OnGameOptionsApplied;
		}

		private void Update()
		{
			if (this.active.Count > 0)
			{
				// Drives tick-based conditions such as TimePassCondition every frame while any
				// condition is still active.
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent<HelpTickEvent>(default);
			}

			// Drains conditions queued by DismissLocal, which runs inside the event call chain
			// HandleInternal, TryShow, Show, CloseInfo.
			while (this.UnsubscribeQueue.Count > 0)
			{
				HelpCondition condition = this.UnsubscribeQueue.Dequeue();
				if (ManagerBehaviour<EventDispatcher>.instance)
				{
					condition.UnsubscribeFromEvents(ManagerBehaviour<EventDispatcher>.instance);
				}
			}
		}

		public bool TryShow(HelpInfo info, Dictionary<string, object> arguments = null)
		{
			// Re-triggering the entry already on screen does nothing and reports false.
			if (this.activeInfo == info)
			{
				return false;
			}

			if (!this.CanShow(info))
			{
				return false;
			}

			this.Show(info, arguments);
			return true;
		}

		/// <summary>
		/// Unlike TryShow, this skips CanShow, so HelpOpener can reopen an entry that was already
		/// dismissed.
		/// </summary>
		public void Show(HelpInfo info, Dictionary<string, object> arguments = null)
		{
			if (this.activeInfo == info)
			{
				return;
			}

			// Replacing an entry closes it first, which counts as a local dismissal of the old
			// entry.
			if (this.activeInfo)
			{
				this.CloseInfo();
			}

			this.activeInfo = info;

			// Need to ensure .arguments reference isn't changed because scripts can reference it, which need to keep pointing at the same Dictionary
			this.arguments.Clear();
			if (arguments is object)
			{
				foreach (KeyValuePair<string, object> pair in arguments)
				{
					this.arguments.Add(pair.Key, pair.Value);
				}
			}

			// Handlers receive the caller's dictionary, not the copy; it may be null when no
			// arguments were passed.
			this.onInfoShownEvent?.Invoke(info, arguments);
			// TimePassCondition uses this to enforce minSecondsAfterLastHelp.
			this.LastHelpUnscaledTime = UnityEngine.Time.unscaledTime;
		}

		public void CloseInfo()
		{
			if (this.activeInfo)
			{
				// Closing is a local dismissal, so the entry's conditions stop firing for the rest
				// of this game.
				this.DismissLocal(this.activeInfo);
				this.lastInfo = activeInfo;
				this.activeInfo = null;
				this.onInfoHideEvent?.Invoke();
			}
		}

		public void DismissLocal(HelpInfo helpInfo)
		{
			// HashSet.Add returns false for an entry that is already dismissed, so its conditions
			// are never queued twice.
			if (this.dismissed.Add(helpInfo))
			{
				foreach (HelpCondition condition in this.active)
				{
					if (condition.info == helpInfo)
					{
						this.UnsubscribeQueue.Enqueue(condition);
					}
				}

				// Once active is empty, Update stops dispatching HelpTickEvent.
				this.active.RemoveAll(c => c.info == helpInfo);
			}
		}

		public void DismissGlobal(HelpInfo helpInfo)
		{
			if (!helpInfo)
			{
				return;
			}

			// The value 1 is only a marker; CanShow checks whether the key exists.
			PlayerPrefs.SetInt(this.GetInfoKey(helpInfo), 1);

			if (this.activeInfo == helpInfo)
			{
				this.CloseInfo();
			}
		}

		/// <summary>
		/// Covers only conditions loaded by the last Initialize and does not resubscribe them.
		/// Reset entries fire again only after the next Initialize.
		/// </summary>
		public void ResetAll()
		{
			foreach (HelpCondition condition in this.allConditions)
			{
				string key = this.GetInfoKey(condition.info);

				if (PlayerPrefs.HasKey(key))
				{
					PlayerPrefs.DeleteKey(key);
				}

				this.dismissed.Remove(condition.info);
			}
		}

		/// <summary>
		/// Holds the arguments of the last shown entry and is not cleared on close.
		/// </summary>
		public readonly Dictionary<string, object> arguments = new Dictionary<string, object>();

		private readonly List<HelpCondition> allConditions = new List<HelpCondition>();

		private readonly List<HelpCondition> active = new List<HelpCondition>();

		[SavegameSerialized]
		private HelpInfoHashSet dismissed = new HelpInfoHashSet();

		private readonly Queue<HelpCondition> UnsubscribeQueue = new Queue<HelpCondition>();

		[SavegameSpecialSerialized]
		public class HelpInfoHashSet : SavegameHashSet<HelpInfo>
		{
			public override void SerializeElement(BinaryWriter writer, HelpInfo element)
			{
				writer.Write(element.name);
			}

			/// <summary>
			/// Looks the entry up by its saved name. The returned bool reports whether a HelpInfo
			/// asset with that name was found.
			/// </summary>
			public override bool DeserializeElement(BinaryReader reader, out HelpInfo helpInfo)
			{
				return GameData.instance.TryGetAsset<HelpInfo>(reader.ReadString(), out helpInfo);
			}
		}
	}
}
