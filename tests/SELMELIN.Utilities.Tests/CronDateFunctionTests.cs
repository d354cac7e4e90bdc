/*
 * Checks CronDateFunction on Quartz-style expressions, with seconds first and ? for an unused day
 * field. The fifth argument picks Absolute, where occurrences land on the expression's fire times,
 * or Relative, where start and due move on by the expression's period. The next two arguments are
 * always Absolute and then Relative here. Results are tuples of start, due and a third date, keyed
 * from 1.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SELMELIN.Utilities.Tests
{
    public class CronDateFunctionTests
    {
        private const int Absolute = 1, Relative = 2;
        private const string Weekly = "0 0 9 ? * MON", Monthly = "0 0 9 1 * ?";
        // a Wednesday, two hours long
        private static readonly DateTime Start = new DateTime(2026, 1, 7, 10, 0, 0), Due = Start.AddHours(2);

        [Fact]
        public void GetDateTimesFromCronExpression_Absolute_FollowsTheFireTimesUntilTheEnd()
        {
            // Mondays at 9:00 after the Wednesday start and before 31 January are 12, 19 and 26
            // January. Each due is 11:00, keeping the two-hour length.
            var dates = CronDateFunction.GetDateTimesFromCronExpression(Weekly, Start, Due, new DateTime(2026, 1, 31), Absolute, Absolute, Relative);

            Assert.Equal(new[] { 12, 19, 26 }, dates.Values.Select(d => d.Item1.Day));
            Assert.Equal(new[] { 1, 2, 3 }, dates.Keys);
            Assert.Equal(Tuple.Create(new DateTime(2026, 1, 12, 9, 0, 0), new DateTime(2026, 1, 12, 11, 0, 0), new DateTime(2026, 1, 12, 9, 0, 0)), dates[1]);

            // an expression whose fire times end before the end of the recurrence
            var lastYear = Task.Run(() => CronDateFunction.GetDateTimesFromCronExpression(Weekly + " 2026", Start.AddMonths(11), Due.AddMonths(11), new DateTime(2027, 6, 30), Absolute, Absolute, Relative));
            // 11 months on, the start is Monday 7 December 2026 at 10:00, past that day's 9:00
            // fire. With the year fixed to 2026 only 14, 21 and 28 December remain. The 10-second
            // wait fails the test if the search never stops once fire times run out.
            Assert.True(lastYear.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { 14, 21, 28 }, lastYear.Result.Values.Select(d => d.Item1.Day));
        }

        [Fact]
        public void GetDateTimesFromCronExpression_Relative_MovesStartAndDueByThePeriod()
        {
            // The weekly period is 7 days, so the starts are 14, 21 and 28 January at 10:00; 4
            // February is past the end.
            var dates = CronDateFunction.GetDateTimesFromCronExpression(Weekly, Start, Due, new DateTime(2026, 1, 31), Relative, Absolute, Relative);

            Assert.Equal(new[] { Start.AddDays(7), Start.AddDays(14), Start.AddDays(21) }, dates.Values.Select(d => d.Item1));
            Assert.All(dates.Values, d => Assert.Equal(Due - Start, d.Item2 - d.Item1));
        }

        [Fact]
        public void GetDateTimesFromCronExpression_RelativeMonthly_KeepsTheStartDayAcrossMonths()
        {
            // Starting on 15 January, each month keeps day 15 at 10:00, not the expression's 1st
            // at 9:00. That gives 15 February, 15 March and 15 April, all before 30 April.
            var dates = CronDateFunction.GetDateTimesFromCronExpression(Monthly, Start.AddDays(8), Due.AddDays(8), new DateTime(2026, 4, 30), Relative, Absolute, Relative);

            Assert.Equal(new[] { new DateTime(2026, 2, 15, 10, 0, 0), new DateTime(2026, 3, 15, 10, 0, 0), new DateTime(2026, 4, 15, 10, 0, 0) }, dates.Values.Select(d => d.Item1));
        }

        [Fact]
        public void GetDateTimeFromCronExpression_Absolute_GivesTheNextFireTimeAndDuration()
        {
            // The last argument is a span. With zero, due keeps the start-to-due length, giving
            // 11:00; with 30 minutes, due becomes the fire time plus that span, giving 9:30.
            var next = CronDateFunction.GetDateTimeFromCronExpression(Weekly, Start, Due, Absolute, Absolute, Relative, TimeSpan.Zero);
            Assert.Equal(Tuple.Create(new DateTime(2026, 1, 12, 9, 0, 0), new DateTime(2026, 1, 12, 11, 0, 0), new DateTime(2026, 1, 12, 9, 0, 0)), next);

            next = CronDateFunction.GetDateTimeFromCronExpression(Weekly, Start, Due, Absolute, Absolute, Relative, TimeSpan.FromMinutes(30));
            Assert.Equal(new DateTime(2026, 1, 12, 9, 30, 0), next.Item2);
        }

        [Theory]
        [InlineData(Weekly, 7)]
        [InlineData(Monthly, 31)]
        public void GetDateTimeFromCronExpression_Relative_GivesTheFirstOccurrenceOfTheSeries(string cron, int days)
        {
            // Key 1 is the first occurrence of the relative series. Weekly gives 7 + 7 = 14
            // January, and monthly gives 7 + 31 = 7 February.
            var first = CronDateFunction.GetDateTimesFromCronExpression(cron, Start, Due, Start.AddYears(1), Relative, Absolute, Relative)[1];

            var next = CronDateFunction.GetDateTimeFromCronExpression(cron, Start, Due, Relative, Absolute, Relative, TimeSpan.Zero);

            Assert.Equal(first, next);
            Assert.Equal(Start.AddDays(days), next.Item1);
            // A one-hour span puts due one hour after the relative start instead of keeping the
            // original two hours.
            Assert.Equal(Start.AddDays(days).AddHours(1), CronDateFunction.GetDateTimeFromCronExpression(cron, Start, Due, Relative, Absolute, Relative, TimeSpan.FromHours(1)).Item2);
        }
    }
}
