/*
 * Advances the in-game calendar one day at a time on a repeating timer and raises day, week, month
 * and year events around each change. A running day count, plus a month count derived from it, is
 * the only state kept in savegames. Day, month, year, today and the display string are all rebuilt
 * from these counts. Start events for a period always follow the matching end events, and the date
 * changes between the two groups.
 */
namespace ProjectAutomata {
  using System;
  using UnityEngine;
  using UnityEngine.Serialization;

  [SavegameManagerObject]
  public class TimeManager : ManagerBehaviour<TimeManager>, ILateWorldReadyListener {
    
    [FormerlySerializedAs("SecondsPerDay")]
    public float secondsPerDay;
    public GameDate startDate { get; private set; }
    [FormerlySerializedAs("startMonth")] public int seasonStartMonth;

    public delegate void TimeManagerCallback(GameDate gd);
    /// <summary>
    /// End events receive the outgoing date, and start events receive the new one.
    /// </summary>
    public event TimeManagerCallback onDayStart, onWeekStart, onMonthStart, onYearStart, onDayEnd, onWeekEnd, onMonthEnd, onYearEnd;

    [Header("DEBUG")]
    public GameDate today;
    public int day, month, year;
    public string dateVisual;
    [SavegameSerialized]
    private int _days, _months;

    public int GetDayOfWeek() {
      // Counts from zero at the first day of the calendar, so the value 0 is the day on which week
      // events fire.
      return (_days % 7);
    }

    #region ISavegameDeserializeCallback
    public void OnSavegameDeserialize() {
      this.UpdateInternalStateFromDayCount();
    }
    #endregion ISavegameDeserializeCallback
    
    private void NewDay() {
      _days++;
      // Day 29 in zero-based counting gives day 30 of month 1. The next tick makes _days 30 and
      // _months 1, which gives day 1 of month 2 and so a month change.
      _months = _days / 30;
      var newDay = (_days % 30) + 1;
      var newMonth = (_months % 12) + 1;
      var newYear = (_months / 12) + 1;
      var yearChange = newYear > year;
      // A year change also counts as a month change because the month number wraps from 12 back to
      // 1 and so never compares as greater.
      var monthChange = yearChange || (newMonth > month);
      var weekChange = (_days % 7) == 0;
      // End events fire while today still holds the previous date, in order day, week, month,
      // year.
      InvokeCallback(this.onDayEnd, "onDayEnd");
      if (weekChange) {
        InvokeCallback(this.onWeekEnd, "onWeekEnd");
      }
      if (monthChange) {
        InvokeCallback(this.onMonthEnd, "onMonthEnd");
      }
      if (yearChange) {
        InvokeCallback(this.onYearEnd, "onYearEnd");
      }
      day = newDay;
      month = newMonth;
      year = newYear;
      today = new GameDate(year, month, day);
      this.dateVisual = this.today.ToUiString();
      InvokeCallback(this.onDayStart, "onDayStart");
      if (weekChange) {
	        InvokeCallback(this.onWeekStart, "onWeekStart");
      }
      if (monthChange) {
          InvokeCallback(this.onMonthStart, "onMonthStart");
      }
      if (yearChange) {
          InvokeCallback(this.onYearStart, "onYearStart");
      }
    }
    
    /**
     * safely try to invoke an event callback, and log errors that may occur during execution of callback function's body
     */
    private void InvokeCallback(TimeManagerCallback callback, string callbackName) {
      if (callback == null) {
        return;
      }
      // Each subscriber is called separately, so an exception in one is logged and the rest still
      // run.
      foreach (TimeManagerCallback c in callback.GetInvocationList()) {
        try {
          c(today);
        } catch (Exception exception) {
          Debug.LogError("Exception thrown by '" + callbackName + "' callback!");
          Debug.LogException(exception);
        }
      }
    }

    void OnValidate() {
      // Replaces zero or negative values with 1 so the repeating timer always gets a positive
      // interval.
      this.secondsPerDay = this.secondsPerDay <= 0f ? 1.0f : this.secondsPerDay;
    }

    private void UpdateInternalStateFromDayCount() {
      day = (_days % 30) + 1;
      // Reads the saved _months instead of deriving it from _days, so the two saved counts must
      // agree.
      month = (_months % 12) + 1;
      year = (_months / 12) + 1;
      today = new GameDate(year, month, day);
      this.dateVisual = this.today.ToUiString();
    }

    protected override void Awake() {
      base.Awake();
      // With seasons on, the calendar starts at the first day of the month after seasonStartMonth
      // months. A value of 3 gives _days 90, which is day 1 of month 4, year 1.
      _months = GameOptions.seasons ? this.seasonStartMonth : 0;
      _days = _months * 30;
      this.UpdateInternalStateFromDayCount();
      this.startDate = new GameDate(year, month, day);
    }

    #region ILateWorldReadyListener
    public void OnLateWorldBecameReady(bool isLoadedFromSavegame) {
      // InvokeRepeating runs on scaled time, so SpeedControls' time scale sets the pace of days,
      // and a pause stops them.
      base.InvokeRepeating("NewDay", this.secondsPerDay, this.secondsPerDay);
    }
    #endregion ILateWorldReadyListener
  }
}
