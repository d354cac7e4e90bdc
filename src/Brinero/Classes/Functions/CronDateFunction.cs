/*
 * Turns a Quartz cron expression into occurrence dates, each a tuple of start, due and a third
 * value equal to the start. In absolute mode each occurrence is the cron fire time after the
 * previous one. In relative mode the gap between the first two fire times becomes a fixed period
 * added to the previous start and due dates, with day-of-month corrections when those fire times
 * fall in different months. GetDateTimeFromCronExpression returns only the next occurrence, and in
 * relative mode it takes the first entry from GetDateTimesFromCronExpression.
 */
using Quartz;
using System;
using System.Collections.Generic;

namespace SELMELIN.Utilities {
    public class CronDateFunction {

        /// <summary>
        /// Keys run 1, 2, 3 in date order. The dictionary is empty when no occurrence falls on or
        /// before end_recurrence_date, or when DateIterationType matches neither mode.
        /// </summary>
        public static Dictionary<int, Tuple<DateTime, DateTime, DateTime>> GetDateTimesFromCronExpression(string cronExpression,
                                                                                                            DateTime start_date,
                                                                                                            DateTime due_date,
                                                                                                            DateTime end_recurrence_date,
                                                                                                            int DateIterationType,
                                                                                                            int AbsoluteType,
                                                                                                            int RelativeType) {

            Dictionary<int, Tuple<DateTime, DateTime, DateTime>> dateTimesInCronExpression = new Dictionary<int, Tuple<DateTime, DateTime, DateTime>>();

            CronExpression cron_expression = new CronExpression(cronExpression);

            DateTime startDate = start_date;
            DateTime dueDate = due_date;

            bool isCrossingMonths = false;
            DateTime startDateFromIteration = new DateTime();
            DateTime dueDateFromIteration = new DateTime();
            // This is the original day of month that relative occurrences are pulled back to after
            // a month-crossing step.
            int startDayOfIteration = startDate.Day;
            // In absolute mode each occurrence's due date is its fire time plus this original
            // start-to-due span.
            TimeSpan iterationsTimeLapse = due_date - start_date;

            int i = 1;
            if (DateIterationType == AbsoluteType) {
                while (dueDate <= end_recurrence_date) {

                    // Each search starts from the last fire time, so fire times come out strictly
                    // increasing. The loop stops when Quartz returns null or the next fire time
                    // passes the end date.
                    DateTimeOffset? nextValidTimeAfterDueDate = cron_expression.GetNextValidTimeAfter(dueDate);

                    if (nextValidTimeAfterDueDate != null) {
                        dueDate = nextValidTimeAfterDueDate.Value.LocalDateTime;
                        if (dueDate > end_recurrence_date)
                            break;
                        dateTimesInCronExpression.Add(i, new Tuple<DateTime, DateTime, DateTime>(dueDate, dueDate.Add(iterationsTimeLapse), dueDate));
                        i++;
                    }
                    else
                        break;
                }
            }
            else if (DateIterationType == RelativeType) {
                DateTimeOffset? nextValidTimeAfterStartDate = cron_expression.GetNextValidTimeAfter(start_date);
                // Both lookups need the expression to fire at least twice after start_date;
                // otherwise Value throws InvalidOperationException.
                DateTimeOffset? secondValidTimeAfterStartDate = cron_expression.GetNextValidTimeAfter(nextValidTimeAfterStartDate.Value.LocalDateTime);
                TimeSpan period = (secondValidTimeAfterStartDate.Value.LocalDateTime - nextValidTimeAfterStartDate.Value.LocalDateTime);
                if (Math.Abs(secondValidTimeAfterStartDate.Value.LocalDateTime.Month - nextValidTimeAfterStartDate.Value.LocalDateTime.Month) > 0) {
                    isCrossingMonths = true;

                    // Two days are added when the first fire time is in January or February and
                    // the second is in a month after February. For example, fire times on 15
                    // February and 15 March of a non-leap year are 28 days apart, so the period
                    // becomes 30 days.
                    if (secondValidTimeAfterStartDate.Value.LocalDateTime.Month > 2 && !(2 < nextValidTimeAfterStartDate.Value.LocalDateTime.Month)) {
                        period = period.Add(new TimeSpan(2, 0, 0, 0));
                    }
                }
                // In this branch dueDate keeps its starting value, so the loop ends only through
                // the break once a computed due date passes end_recurrence_date.
                while (dueDate <= end_recurrence_date) {
                    // start_date and due_date hold the previous occurrence and are reassigned at
                    // the end of each pass, so each step adds one period to it.
                    startDateFromIteration = start_date.Add(period);
                    dueDateFromIteration = due_date.Add(period);

                    if (isCrossingMonths) {
                        int totalDaysOfMonths = DateTime.DaysInMonth(start_date.Year, start_date.Month) + DateTime.DaysInMonth(startDateFromIteration.Year, startDateFromIteration.Month);
                        // For periods longer than 31 days, the shortfall against the two months'
                        // day counts is added. With a 61-day period from 15 January of a non-leap
                        // year, the step lands on 17 March; the two months total 62 days, so one
                        // day is added to reach 18 March.
                        if (totalDaysOfMonths > period.Days && period.TotalDays > 31) {
                            startDateFromIteration = startDateFromIteration.Add(new TimeSpan(totalDaysOfMonths - period.Days, 0, 0, 0));
                            dueDateFromIteration = dueDateFromIteration.Add(new TimeSpan(totalDaysOfMonths - period.Days, 0, 0, 0));
                        }
                        int startDayOfStartIteration = startDateFromIteration.Day;
                        int monthDaysOfStartIteration = DateTime.DaysInMonth(startDateFromIteration.Year, startDateFromIteration.Month);

                        // The start is then snapped back to the original day of month, or to the
                        // month's last day when the month is too short. Continuing the example, 18
                        // March moves back 3 days to 15 March, while an original day 31 that lands
                        // on 28 February stays there. The due date shifts by the same number of
                        // days.
                        if (startDateFromIteration.Day < startDayOfIteration) {
                            if (startDateFromIteration.Day <= monthDaysOfStartIteration && startDayOfIteration < monthDaysOfStartIteration) {
                                startDateFromIteration = startDateFromIteration.AddDays(startDayOfIteration - startDayOfStartIteration);
                                dueDateFromIteration = dueDateFromIteration.AddDays(startDayOfIteration - startDayOfStartIteration);
                            }
                            else if (startDateFromIteration.Day <= monthDaysOfStartIteration && !(startDayOfIteration < monthDaysOfStartIteration)) {
                                startDateFromIteration = startDateFromIteration.AddDays(monthDaysOfStartIteration - startDayOfStartIteration);
                                dueDateFromIteration = dueDateFromIteration.AddDays(monthDaysOfStartIteration - startDayOfStartIteration);
                            }
                        }
                        else if (startDateFromIteration.Day > startDayOfIteration) {
                            if (startDateFromIteration.Day <= monthDaysOfStartIteration && startDayOfIteration < monthDaysOfStartIteration) {
                                startDateFromIteration = startDateFromIteration.AddDays(startDayOfIteration - startDayOfStartIteration);
                                dueDateFromIteration = dueDateFromIteration.AddDays(startDayOfIteration - startDayOfStartIteration);
                            }
                        }

                    }

                    if (dueDateFromIteration > end_recurrence_date)
                        break;
                    start_date = startDateFromIteration;
                    due_date = dueDateFromIteration;
                    dateTimesInCronExpression.Add(i, new Tuple<DateTime, DateTime, DateTime>(start_date, due_date, start_date));
                    i++;
                }
            }
            return dateTimesInCronExpression;
        }

        public static Tuple<DateTime, DateTime, DateTime> GetDateTimeFromCronExpression(string cronExpression,
                                                                                        DateTime start_date,
                                                                                        DateTime due_date,
                                                                                        int DateIterationType,
                                                                                        int AbsoluteType,
                                                                                        int RelativeType,
                                                                                        TimeSpan duration) {

            // This is returned unchanged, as three DateTime.MinValue values, when absolute mode
            // finds no next fire time or DateIterationType matches neither mode.
            Tuple<DateTime, DateTime, DateTime> dateTimeInCronExpression = new Tuple<DateTime, DateTime, DateTime>(new DateTime(),
                                                                                                                    new DateTime(),
                                                                                                                    new DateTime());

            CronExpression cron_expression = new CronExpression(cronExpression);

            DateTime startDate = start_date;
            DateTime dueDate = due_date;
            // A non-zero duration overrides the start-to-due span when the returned due date is
            // computed.
            TimeSpan iterationsTimeLapse = duration.TotalSeconds != 0 ? duration : due_date - start_date;
            if (DateIterationType == AbsoluteType) {
                DateTimeOffset? nextValidTimeAfterDueDate = cron_expression.GetNextValidTimeAfter(dueDate);

                if (nextValidTimeAfterDueDate != null) {
                    dueDate = nextValidTimeAfterDueDate.Value.LocalDateTime;
                    dateTimeInCronExpression = new Tuple<DateTime, DateTime, DateTime>(dueDate, dueDate.Add(iterationsTimeLapse), dueDate);
                }
            }
            else if (DateIterationType == RelativeType) {
                // the first occurrence lies one period on, plus at most the three months that the month-crossing rule adds
                DateTimeOffset firstValidTime = cron_expression.GetNextValidTimeAfter(start_date).Value;
                // This period only sizes the search window passed below; the list method works out
                // its own period and month corrections.
                TimeSpan period = cron_expression.GetNextValidTimeAfter(firstValidTime).Value - firstValidTime;
                // RelativeType is passed as the iteration type, so the relative branch runs, and
                // entry 1 is its first occurrence. If no occurrence falls inside the window, the
                // indexer throws KeyNotFoundException. Only the start of that entry is kept.
                startDate = GetDateTimesFromCronExpression(cronExpression, start_date, due_date, due_date.Add(period).AddMonths(3), RelativeType, AbsoluteType, RelativeType)[1].Item1;
                // The due date comes from this method's own span or duration, not from the list
                // entry.
                dateTimeInCronExpression = new Tuple<DateTime, DateTime, DateTime>(startDate, startDate.Add(iterationsTimeLapse), startDate);
            }
            return dateTimeInCronExpression;
        }
    }
}
