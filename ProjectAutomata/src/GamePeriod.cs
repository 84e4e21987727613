/*
 * Represents a span of years, months and days that can be added to or subtracted from a GameDate.
 * Every conversion to days goes through CountDays, using the calendar's 30-day months and 360-day
 * years. AddDays and AddMonths carry overflow upward, and the localized ToString builds a readable
 * text from the parts that are not zero.
 */
namespace ProjectAutomata {
  using System;

  [System.Serializable]
  public struct GamePeriod : IEquatable<GamePeriod> {
    /// <summary>
    /// The fields are public and mutable, unlike GameDate. Equals compares them one by one, so 1
    /// month and 30 days are not Equal, even though neither is &lt; or &gt; the other.
    /// </summary>
    public int Years, Months, Days;
    /// helper periods
    public static GamePeriod year = new GamePeriod(1, 0, 0);
    public static GamePeriod month = new GamePeriod(0, 1, 0);
    public static GamePeriod week = new GamePeriod(0, 0, GameDate.DAYS_IN_A_WEEK);
    public static GamePeriod fortnight = new GamePeriod(0, 0, GameDate.DAYS_IN_A_WEEK * 2);
    public static GamePeriod day = new GamePeriod(0, 0, 1);

    /// <summary>
    /// Copies the date's numbers directly, so 5 March of year 2 becomes a span of 2 years, 3 months
    /// and 5 days.
    /// </summary>
    public GamePeriod(GameDate gd) {
      this.Years = gd.Year;
      this.Months = gd.Month;
      this.Days = gd.Day;
    }
    public GamePeriod(int years, int months, int days) {
      this.Years = years;
      this.Months = months;
      this.Days = days;
    }
    public int CountDays() {
      return this.Years * GameDate.DAYS_IN_A_YEAR + this.Months * GameDate.DAYS_IN_A_MONTH + this.Days;
    }

    /// add this period to a date
    public static GameDate operator +(GamePeriod period, GameDate gd) {
      return gd + period;
    }
    
    /// add this period to a date
    public static GameDate operator +(GameDate gd, GamePeriod period) {
      // Applying a period always goes through total days, so 1 month adds 30 days and 1 year adds
      // 360.
      return gd.AddDays(period.CountDays());
    }
    
    /// subtract this period from a date
    public static GameDate operator -(GamePeriod period, GameDate gd) {
      // The operand order does not matter: the period is subtracted from the date either way.
      return gd - period;
    }
    
    /// subtract this period from a date
    public static GameDate operator -(GameDate gd, GamePeriod period) {
      return gd.AddDays(-period.CountDays());
    }
    
    public static bool operator >(GamePeriod p, GamePeriod q) {
      return p.CountDays() > q.CountDays();
    }
    public static bool operator <(GamePeriod p, GamePeriod q) {
      return p.CountDays() < q.CountDays();
    }

    public GamePeriod AddDays(int days) {
      days = this.Days + days;
      // Only an upward carry is handled here. A sum of exactly 30 stays as 30 days rather than
      // becoming a month.
      if (days <= GameDate.DAYS_IN_A_MONTH) {
        return new GamePeriod(this.Years, this.Months, days);
      }
      // Days 20 plus 15 gives 35, which becomes 1 carried month and 5 days.
      var additionalMonths = days / GameDate.DAYS_IN_A_MONTH;
      days %= GameDate.DAYS_IN_A_MONTH;
      return new GamePeriod(this.Years, this.Months, days).AddMonths(additionalMonths);
    }
    public GamePeriod AddMonths(int months) {
      months = this.Months + months;
      if (months <= GameDate.MONTHS_IN_A_YEAR) {
        return new GamePeriod(this.Years, months, this.Days);
      }
      // 13 months becomes 1 year and 1 month.
      var additionalYears = months / GameDate.MONTHS_IN_A_YEAR;
      months %= GameDate.MONTHS_IN_A_YEAR;
      return new GamePeriod(this.Years + additionalYears, months, this.Days);
    }
    public GamePeriod AddYears(int years) {
      return new GamePeriod(this.Years + years, this.Months, this.Days);
    }
    public bool Equals(GamePeriod other) {
      return this.Days == other.Days && this.Months == other.Months && this.Years == other.Years;
    }
    public string ToString(GeneralLocalizations generalLocalizations, string separator = ", ") {
      // The list is borrowed from a pool and handed back only after Join has copied its contents
      // into the result string.
      var parts = ListPool<string>.Get();
      if (Years != 0) {
        // The singular word is used only for exactly 1, so 0 would be plural, but zero parts are
        // skipped entirely. An all-zero period yields an empty string.
        parts.Add(string.Format("{0} {1}", Years, Years != 1 ? generalLocalizations.time.years : generalLocalizations.time.year));
      }
      if (Months != 0) {
        parts.Add(string.Format("{0} {1}", Months, Months != 1 ? generalLocalizations.time.months : generalLocalizations.time.month));
      }
      if (Days != 0) {
        parts.Add(string.Format("{0} {1}", Days, Days != 1 ? generalLocalizations.time.days : generalLocalizations.time.day));
      }
      var ret = string.Join(separator, parts);
      ListPool<string>.Return(parts);
      return ret;
    }
  }
}
