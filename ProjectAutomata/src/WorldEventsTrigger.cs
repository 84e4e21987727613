/*
 * Loads one kind of world event definition and turns it into active events. InitializeEvents must
 * run before any trigger: it caches every asset of TData from GameData and buckets the
 * manual-trigger ones into per-month lists. Random triggering asks the subclass for an eligible
 * event and activates it on the active player's agent. Name-based triggering resolves the name in
 * the cached array and hands the data to the subclass's TriggerEvent overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;


namespace ProjectAutomata
{
    /// <summary>
    /// Shared loading and lookup for static and dynamic event definitions, with manual-trigger data
    /// grouped by calendar month.
    /// </summary>
    public abstract class WorldEventsTrigger<TData, TEvent> where TData : WorldEventDataBase where TEvent : WorldEventBase
    {
      [Header("Runtime Debug (loaded from GDB)")]
      [SerializeField]
      protected TData[] _eventData;
      /// <summary>
      /// Keys 1 to 12, rebuilt by InitializeEvents; one definition appears under every month whose
      /// bit is set in its mask.
      /// </summary>
      protected readonly Dictionary<int, IList<TData>> _eventDataByMonth = new Dictionary<int, IList<TData>>();

      public TData[] eventData
      {
        get
        {
          return this._eventData;
        }
      }

      public virtual void InitializeEvents()
      {
        // Replaces any earlier array, so calling again reloads the definitions and name lookups
        // see the new set.
        this._eventData = Enumerable.ToArray<TData>(Enumerable.Cast<TData>(GameData.instance.GetAssetsRO(typeof (TData))));
        for (int index = 1; index <= 12; ++index)
        {
          List<TData> dataList = new List<TData>();
          this._eventDataByMonth[index] = dataList;
          // Month m maps to bit m-1 of the data's month mask: March tests 1 << 2 = 4.
          int monthBit = 1 << index - 1;
          foreach (TData data in this._eventData)
          {
            // Only MANUAL definitions go into the month lists; others are reachable only through
            // eventData.
            if (data.triggerMode == WorldEventTriggerMode.MANUAL && (monthBit & (int) data.when) != 0)
              dataList.Add(data);
          }
        }
      }

      public bool TriggerRandomEvent(GameDate gameDate)
      {
        // Random events always target the active player, never an AI actor.
        IWorldEventAgent worldEvents = Player.activeActor.worldEvents;
        Debug.Log("Attempting to trigger new event for actor '" + worldEvents.actor.actorName + "'.");
        TEvent randomEvent = this.GetRandomEvent(gameDate, worldEvents);
        // A null result from the subclass means nothing was eligible; no event is activated and
        // false is returned.
        if (randomEvent == null)
        {
          Debug.Log("No eligible event for actor '" + worldEvents.actor.actorName + "' found.");
          return false;
        }
        worldEvents.ActivateEvent(randomEvent);
        return true;
      }

      protected abstract TEvent GetRandomEvent(GameDate gameDate, IWorldEventAgent agent);

      public abstract bool TriggerEvent(TData data, IWorldEventAgent agent);

      public abstract bool TriggerEvent(TData data, IWorldEventAgent agent, WorldEventCreationParams parameters);

      /// <summary>
      /// Returns false with an error log when the name is unknown; otherwise returns whatever the
      /// subclass overload reports.
      /// </summary>
      public bool TriggerEvent(string eventName, IWorldEventAgent agent)
      {
        TData eventDataByName = this.GetEventDataByName(eventName);
        // The cast lets Unity's null check treat destroyed assets as missing.
        if ((UnityEngine.Object) eventDataByName == null)
        {
          Debug.LogError("Can't trigger event '" + eventName + "' - no data found");
          return false;
        }
        return this.TriggerEvent(eventDataByName, agent);
      }

      /// <summary>
      /// Same lookup as above, passing the creation parameters through to the subclass.
      /// </summary>
      public bool TriggerEvent(string eventName, IWorldEventAgent agent, WorldEventCreationParams parameters)
      {
        TData eventDataByName = this.GetEventDataByName(eventName);
        if ((UnityEngine.Object) eventDataByName == null)
        {
          Debug.LogError("Can't trigger event '" + eventName + "' - no data found");
          return false;
        }
        return this.TriggerEvent(eventDataByName, agent, parameters);
      }

      private TData GetEventDataByName(string eventName)
      {
        // Names match case-insensitively; with duplicates the first in load order wins.
        return Enumerable.FirstOrDefault<TData>(this._eventData, e => string.Equals(e.eventName, eventName, StringComparison.OrdinalIgnoreCase));
      }
    }
}
