/*
 * Models an in-game calendar with 30-day months, 12-month years and 360-day years, stored as
 * immutable year, month and day fields. Date arithmetic goes through AddDays and AddMonths, which
 * fold overflow and underflow into the next larger unit, while CountDays flattens a date to a day
 * count for random picks and for subtraction into a GamePeriod. Equality is field by field, and
 * ordering compares year, then month, then day.
 */
namespace ProjectAutomata {
  using System;
  using UnityEngine;

  [System.Serializable]
  public struct GameDate : IEquatable<GameDate>, IComparable<GameDate> {
    public readonly int Day, Month, Year;
    /// <summary>
    /// CountDays gives this date 360 + 30 + 1 - 360 - 30 = 1, so the earliest valid date counts as
    /// day 1.
    /// </summary>
    public static readonly GameDate MIN_DATE = new GameDate(1, 1, 1);
    public static readonly string[] Months = {
      "January", "February", "March", "April", "May", "June",
      "July", "August", "September", "October", "November", "December"
    };
    public static readonly string[] Days = {
      "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"
    };

    /// <summary>
    /// Every month has DAYS_IN_A_MONTH days, so the year length below is 12 * 30 = 360.
    /// </summary>
    public const int MONTHS_IN_A_YEAR = 12;
    public const int DAYS_IN_A_WEEK = 7;
    public const int DAYS_IN_A_MONTH = 30;
    public const int DAYS_IN_A_YEAR = MONTHS_IN_A_YEAR * DAYS_IN_A_MONTH;

    public GameDate(GameDate date) {
      this.Day = date.Day;
      this.Month = date.Month;
      this.Year = date.Year;
    }
    public GameDate(int year, int month, int day) {
      // Out-of-range values are only logged: the fields are still assigned, so an invalid date can
      // exist and later index Months out of range.
      if(day <= 0 || day > DAYS_IN_A_MONTH || month <= 0 || month > MONTHS_IN_A_YEAR) {
        Debug.LogError(string.Format("Invalid {0}. Day: {1}, Month: {2}, Year: {3}.", "GameDate", day, month, year));
      }
      this.Year = year;
      this.Month = month;
      this.Day = day;
    }
    public override string ToString() {
      return this.Day + "/" + this.Month + "/" + this.Year;
    }
    public string ToFullString() {
      // The day is padded to two digits and the year to four, so day 5 of year 12 starts as "05/"
      // and ends as "/0012".
      var stringDay = this.Day.ToString().PadLeft(2, '0');
      var stringYear = this.Year.ToString().PadLeft(4, '0');
      return stringDay + "/" + Months[this.Month - 1] + "/" + stringYear;
    }
    public string ToUiString()
    {
      // Takes the first three letters of the month name, so 3 March of year 2 shows as "Mar 03,
      // Y2".
      return $"{Months[Month - 1].Substring(0, 3)} {Day:00}, Y{Year}";
    }

    public GameDate AddDays(int days) {
      days = this.Day + days;
      // In-month results skip normalisation. A sum of exactly 30 also lands here and stays day 30.
      if (days <= DAYS_IN_A_MONTH && days >= 1) {
        return new GameDate(this.Year, this.Month, days);
      }
      // Integer division and remainder truncate toward zero, so negative sums need the loop below.
      // Day 3 minus 5 gives -2 with 0 months, and the loop turns that into day 28 of the previous
      // month. A sum of 60 gives 2 months and day 0, which the loop turns into day 30 after 1
      // month.
      var additionalMonths = days / DAYS_IN_A_MONTH;
      days %= DAYS_IN_A_MONTH;
      while (days < 1) {
        additionalMonths--;
        days = DAYS_IN_A_MONTH + days;
      }
      // The month carry is handed to AddMonths, which can in turn roll the year.
      return new GameDate(this.Year, this.Month, days).AddMonths(additionalMonths);
    }
    public GameDate AddMonths(int months) {
      months = this.Month + months;
      if (months <= MONTHS_IN_A_YEAR && months >= 1) {
        return new GameDate(this.Year, months, this.Day);
      }
      // Uses the same truncation handling as AddDays. Month 2 minus 3 gives -1, so the loop
      // produces month 11 of the previous year.
      var additionalYears = months / MONTHS_IN_A_YEAR;
      months %= MONTHS_IN_A_YEAR;
      while (months < 1) {
        additionalYears--;
        months = MONTHS_IN_A_YEAR + months;
      }
      return new GameDate(this.Year + additionalYears, months, this.Day);
    }
    public GameDate AddYears(int years) {
      return new GameDate(this.Year + years, this.Month, this.Day);
    }
    /// quick but dirty conversion to number of days that is not guaranteed to be precise
    public int CountDays() {
      return GameDate.DAYS_IN_A_YEAR * this.Year + GameDate.DAYS_IN_A_MONTH * this.Month + this.Day - GameDate.DAYS_IN_A_YEAR - GameDate.DAYS_IN_A_MONTH;
    }
    /// inclusive range
    public static GameDate RandomInRange(GameDate from, GameDate to) {
      var lower = from.CountDays();
      var upper = to.CountDays();
      // Random.Range with int arguments excludes its upper bound, hence the + 1 so that `to`
      // itself can be drawn. The random offset in days is added to `from`.
      return new GameDate(from).AddDays(UnityEngine.Random.Range(0, upper - lower + 1));
    }
    public static GamePeriod operator -(GameDate gd, GameDate gd2) {
      // The absolute day difference is folded into months and years by GamePeriod.AddDays, so a
      // gap of 45 days becomes 1 month and 15 days, whichever operand is earlier.
      return new GamePeriod(0, 0, 0).AddDays(Mathf.Abs(gd2.CountDays() - gd.CountDays()));
    }

    public bool Equals(GameDate other) {
        return other == this;
    }

    public override bool Equals(object obj) {
      return obj is GameDate && this == (GameDate)obj;
    }

    public override int GetHashCode() {
      return Day.GetHashCode() ^ Month.GetHashCode() ^ Year.GetHashCode();
    }

    public static bool operator ==(GameDate x, GameDate y) {
      return x.Day == y.Day && x.Month == y.Month && x.Year == y.Year;
    }
    public static bool operator !=(GameDate x, GameDate y) {
      return !(x == y);
    }
    public static bool operator <(GameDate x, GameDate y) {
      // Compares year first, then month, then day, so months or days never outweigh a later year.
      if (x.Year < y.Year) return true;
      if (x.Year == y.Year) {
        if (x.Month < y.Month) return true;
        if (x.Month == y.Month) return x.Day < y.Day;
      }
      return false;
    }

    public static bool operator >(GameDate x, GameDate y) {
      if (x.Year > y.Year) return true;
      if (x.Year == y.Year) {
        if (x.Month > y.Month) return true;
        if (x.Month == y.Month) return x.Day > y.Day;
      }
      return false;
    }
    public static bool operator <=(GameDate x, GameDate y) {
      return x < y || x == y;
    }

    public static bool operator >=(GameDate x, GameDate y) {
      return x > y || x == y;
    }

    public int CompareTo(GameDate other) {
      // Checks equality first, so only strictly greater dates fall through to 1.
      if(this == other) return 0;
      if(this < other) return -1;
      return 1;
    }
  }
}
