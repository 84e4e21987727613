using Xunit;

namespace ProjectAutomata.Tests {
  /// <summary>The game's calendar (GameDate, GamePeriod): 30-day months, 12-month years, 7-day weeks.</summary>
  public class GameDateTests {
    [Fact]
    public void AddingDaysCarriesAndBorrowsAcrossMonthsAndYears() {
      Assert.Equal(new GameDate(1, 2, 5), new GameDate(1, 1, 25).AddDays(10));
      Assert.Equal(new GameDate(2, 1, 1), new GameDate(1, 12, 30).AddDays(1));
      // A sum that is a whole number of months ends on day 30, never on day 0.
      Assert.Equal(new GameDate(1, 2, 30), new GameDate(1, 1, 30).AddDays(30));
      Assert.Equal(new GameDate(1, 12, 28), new GameDate(2, 1, 3).AddDays(-5));
    }

    [Fact]
    public void PeriodsMoveDatesByWholeWeeksAndYears() {
      var date = new GameDate(3, 4, 10);
      Assert.Equal(new GameDate(3, 4, 17), date + GamePeriod.week);
      Assert.Equal(new GameDate(3, 3, 26), date - GamePeriod.fortnight);
      Assert.Equal(date.AddYears(1), date.AddDays(GameDate.DAYS_IN_A_YEAR));
    }

    [Fact]
    public void DifferenceOfDatesIsAnAbsolutePeriodInYearsMonthsAndDays() {
      var later = new GameDate(2, 3, 10);
      var earlier = new GameDate(1, 1, 5);
      Assert.Equal(new GamePeriod(1, 2, 5), later - earlier);
      Assert.Equal(later - earlier, earlier - later);
    }
  }
}
