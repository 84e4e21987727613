/*
 * Sets up world events once the world is ready and drives them from game-time callbacks.
 * OnLateWorldBecameReady initialises the static and dynamic triggers and fills the filter cache
 * for difficulties 0 to 2. It then gathers the world event agents of the active player and each AI
 * player, re-applies active static events after a savegame load, and subscribes to day start and
 * month end. Each day finished events end and a roll may trigger a random static or dynamic event.
 * Each month end applies the monthly effects of active static events, and OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Serialization;


namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class WorldEventManager : ManagerBehaviour<WorldEventManager>, ILateWorldReadyListener
    {
      /// <summary>
      /// A percentage, scaled at day start by the difficulty's event chance modifier and today's
      /// spawn chance multiplier.
      /// </summary>
      [SerializeField]
      [Range(0f, 100f)]
      private float _dailyEventChance = 10f;
      /// <summary>
      /// The percentage of triggered random events that are dynamic rather than static.
      /// FormerlySerializedAs keeps values saved under the old field name.
      /// </summary>
      [Range(0f, 100f)]
      [FormerlySerializedAs("dynamicEventChance")]
      public float chanceDailyEventWillBeDynamic = 25f;
      /// <summary>
      /// Filled in OnLateWorldBecameReady, the player's agent first and then one per AI player;
      /// every daily, monthly and end-all pass loops over these.
      /// </summary>
      private readonly List<IWorldEventAgent> _worldEventAgents = new List<IWorldEventAgent>();
      private StaticWorldEventsTrigger _staticEvents = new StaticWorldEventsTrigger();
      private DynamicWorldEventsTrigger _dynamicEvents = new DynamicWorldEventsTrigger();
      /// <summary>
      /// The first entry whose year range contains today supplies the multiplier. With a null list
      /// or no match the multiplier is 1.
      /// </summary>
      public List<SpawnChanceModifier> spawnChanceModifiers;

      public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
      {
        this._staticEvents.InitializeEvents();
        this._dynamicEvents.InitializeEvents();
        // Runs once per difficulty 0 to 2. Each pass feeds the static trigger's events together
        // with every MANUAL static event asset, and Union drops duplicates between the two.
        for (int difficulty = 0; difficulty < 3; ++difficulty)
        {
          IEnumerable<StaticWorldEventData> manualEventData = Enumerable.Where(Enumerable.Cast<StaticWorldEventData>(GameData.instance.GetAssetsRO(typeof (StaticWorldEventData))), x => x.triggerMode == WorldEventTriggerMode.MANUAL);
          WorldEventCreator.InitializeFilterCache(Enumerable.Union<StaticWorldEventData>(this._staticEvents.eventData, manualEventData), this._dynamicEvents.eventData, difficulty);
        }
        this._worldEventAgents.Add(Player.activeActor.Get<IWorldEventAgent>());
        foreach (AiPlayer aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
          this._worldEventAgents.Add(aiPlayer.Get<IWorldEventAgent>());
        // Re-application happens only for loaded games, with true as the second argument. The
        // event fires once, after all agents are done.
        if (isLoadedFromSavegame)
        {
          foreach (IWorldEventAgent worldEventAgent in this._worldEventAgents)
          {
            Debug.Log(string.Format("Re-applying world events for actor {0}.", worldEventAgent.actor));
            using (IEnumerator<StaticWorldEvent> enumerator = worldEventAgent.GetActiveStaticEvents().GetEnumerator())
            {
              while (enumerator.MoveNext())
                worldEventAgent.ApplyEventEffect(enumerator.Current, true);
            }
          }
          if (this.effectsReAppliedAfterLoadingSavegame != null)
            this.effectsReAppliedAfterLoadingSavegame();
        }
        // Subscribing last keeps the day and month callbacks from running before the agent list is
        // built.
        ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
        ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
      }

      public void TriggerRandomEvent(GameDate gameDate)
      {
        Debug.Log("Triggering random event!");
        // With the default 25, a Random.value below 0.25 picks a dynamic event. A campaign
        // restriction only logs and skips; it never falls back to the other kind.
        if ((double) UnityEngine.Random.value * 100.0 < (double) this.chanceDailyEventWillBeDynamic)
        {
          if (CampaignController.instance && ManagerBehaviour<CampaignController>.instance.dynamicEventsRestricted)
            Debug.Log("Can't trigger dynamic event, restricted by campaign");
          else
            this.TriggerRandomDynamicEvent(gameDate);
        }
        else if (CampaignController.instance && ManagerBehaviour<CampaignController>.instance.staticEventsRestricted)
          Debug.Log("Can't trigger static event, restricted by campaign");
        else
          this.TriggerRandomStaticEvent(gameDate);
      }

      public bool TriggerRandomStaticEvent(GameDate gameDate)
      {
        return this._staticEvents.TriggerRandomEvent(gameDate);
      }

      public bool TriggerRandomDynamicEvent(GameDate gameDate)
      {
        return this._dynamicEvents.TriggerRandomEvent(gameDate);
      }

      /// <summary>
      /// Each overload forwards to the static trigger and returns its result. Dynamic events are
      /// triggered by name only.
      /// </summary>
      public bool TriggerStaticEvent(string eventName, IWorldEventAgent agent)
      {
        return this._staticEvents.TriggerEvent(eventName, agent);
      }

      public bool TriggerStaticEvent(string eventName, IWorldEventAgent agent, WorldEventCreationParams parameters)
      {
        return this._staticEvents.TriggerEvent(eventName, agent, parameters);
      }

      public bool TriggerStaticEvent(StaticWorldEventData data, IWorldEventAgent agent)
      {
        return this._staticEvents.TriggerEvent(data, agent);
      }

      public bool TriggerStaticEvent(StaticWorldEventData data, IWorldEventAgent agent, WorldEventCreationParams parameters)
      {
        return this._staticEvents.TriggerEvent(data, agent, parameters);
      }

      public bool TriggerDynamicEvent(string eventName, IWorldEventAgent agent)
      {
        return this._dynamicEvents.TriggerEvent(eventName, agent);
      }

      /// <summary>
      /// An exception from UpdateEvents is logged and swallowed, so the random event roll still
      /// runs that day.
      /// </summary>
      private void OnDayStart(GameDate currentDate)
      {
        try
        {
          this.UpdateEvents();
        }
        catch (Exception ex)
        {
          Debug.LogError("Exception while updating events on day start!");
          Debug.LogException(ex);
        }
        float chanceMultiplier = ManagerBehaviour<GameParametersManager>.instance.difficulty.eventChanceModifier * this.GetSpawnChanceModifierForToday();
        // With a daily chance of 10, an event chance modifier of 1.5 and a spawn multiplier of 2,
        // the threshold is 0.01*10*1.5*2 = 0.3, so an event triggers when Random.value is below
        // 0.3.
        if (UnityEngine.Random.value >= 0.01f * this._dailyEventChance * chanceMultiplier)
          return;
        this.TriggerRandomEvent(currentDate);
      }

      private float GetSpawnChanceModifierForToday()
      {
        GameDate today = ManagerBehaviour<TimeManager>.instance.today;
        if (this.spawnChanceModifiers != null)
        {
          foreach (SpawnChanceModifier chanceModifier in this.spawnChanceModifiers)
          {
            if (chanceModifier.IsModifierForDate(today))
              return chanceModifier.multiplier;
          }
        }
        return 1f;
      }

      /// <summary>
      /// For every agent, only effects whose whenToApply is Monthly are applied, once per active
      /// static event holding them.
      /// </summary>
      private void OnMonthEnd(GameDate currentDate)
      {
        foreach (IWorldEventAgent worldEventAgent in this._worldEventAgents)
        {
          foreach (StaticWorldEvent worldEvent in worldEventAgent.GetActiveStaticEvents())
          {
            foreach (WorldEventEffect effect in worldEvent.effects)
            {
              if (effect.data.whenToApply == WorldEventEffectApplyOption.Monthly)
                worldEventAgent.ApplyMonthlyEffect(worldEvent, effect);
            }
          }
        }
      }

      /// <summary>
      /// Each agent ends every event for which IsEventEnded returns true.
      /// </summary>
      private void UpdateEvents()
      {
        foreach (IWorldEventAgent worldEventAgent in this._worldEventAgents)
          worldEventAgent.EndAllWithCondition(e => e.IsEventEnded());
      }

      [ContextMenu("End all")]
      private void EndAll()
      {
        foreach (IWorldEventAgent worldEventAgent in this._worldEventAgents)
        {
          // Copies the active events first, so the loop walks a fixed list even if EndEvent
          // changes the agent's active events.
          foreach (StaticWorldEvent staticWorldEvent in new List<StaticWorldEvent>(worldEventAgent.GetActiveStaticEvents()))
            worldEventAgent.EndEvent(staticWorldEvent);
        }
      }

      /// <summary>
      /// The validator enables the End all menu item only in play mode.
      /// </summary>
      [ContextMenu("End all", true)]
      private bool ValidateEndAll()
      {
        return Application.isPlaying;
      }

      protected override void OnDestroy()
      {
        // The Unity object check skips unsubscribing when the TimeManager is already gone.
        if (ManagerBehaviour<TimeManager>.instance)
        {
          ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
          ManagerBehaviour<TimeManager>.instance.onDayStart -= OnDayStart;
        }
        base.OnDestroy();
      }

      /// <summary>
      /// Raised only after a savegame load, once every agent has re-applied its active static
      /// events.
      /// </summary>
      public event Action effectsReAppliedAfterLoadingSavegame;

      [Serializable]
      public struct SpawnChanceModifier
      {
        public RangedInt yearRange;
        public float multiplier;

        /// <summary>
        /// Both ends of the year range count, so a range of years 3 to 5 matches year 5.
        /// </summary>
        public bool IsModifierForDate(GameDate date)
        {
          return this.yearRange.IsInRangeInclusive(date.Year);
        }
      }
    }
}
