/*
 * Represents a schedule and converts it to and from its database row. MapFrom turns the stored
 * integer times into DateTime values and the comma-separated tag text into an array. MapTo
 * reverses this by joining tags with commas and storing the times as epoch seconds. AllowedDays
 * reads the weekday list out of the Rule string again on every access.
 */
using System.Linq;
using Calbenex.Interfaces.BusinessLayer.Entities;
using System;
using System.Collections.Generic;
using Duplicati.Library.Utility;
using DAL = Calbenex.DAL;

namespace CalbeNex.BusinessLayer.Entities.Backups
{
    internal class Schedule : ISchedule
    {

        public long ID { get; set; }

        public string[] Tags { get; set; }

        public DateTime Time { get; set; }

        public string Repeat { get; set; }

        public DateTime LastRun { get; set; }

        public string Rule { get; set; }
        public DayOfWeek[] AllowedDays
        {

            get
            {

                // Rule is a ';'-separated list. The first part starting with "AllowedWeekDays="
                // (in any letter case) is taken and its remainder split on commas. For example,
                // "AllowedWeekDays=monday,foo,Friday;x=1" gives [Monday, Friday], because names
                // that do not parse are skipped.
                var daysForRuleValue = string.IsNullOrEmpty(Rule) ? null : Rule
                    .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(n => n.StartsWith("AllowedWeekDays=", StringComparison.OrdinalIgnoreCase)).Select(n =>
                    n.Substring("AllowedWeekDays=".Length)
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).FirstOrDefault();

                // Null means there is no rule or no AllowedWeekDays part; a part with no valid day
                // yields an empty array instead.
                if (daysForRuleValue == null)
                {
                    return null;
                }

                return daysForRuleValue
                    .Where(n => Enum.TryParse(n, true, out DayOfWeek _))
                    .Select(n => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), n, true)).ToArray();
            }
        }

        public static Schedule MapFrom(DAL.Entities.Schedule model)
        {
            return new Schedule
            {
                ID = model.ID,
                LastRun = Timeparser.Int64ToDateTime(model.LastRun),
                Rule = model.Rule,
                Repeat = model.Repeat,
                Tags = model.Tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToArray(),
                Time = Timeparser.Int64ToDateTime(model.Time)
            };
        }

        public static IEnumerable<ISchedule> MapFrom(IEnumerable<DAL.Entities.Schedule> dbModels)
        {
            return dbModels.Select(MapFrom);
        }

        public static DAL.Entities.Schedule MapTo(ISchedule schedule)
        {
            return new DAL.Entities.Schedule
            {
                ID = schedule.ID,
                Repeat = schedule.Repeat,
                Rule = schedule.Rule,
                Tags = string.Join(",", schedule.Tags),
                Time = Duplicati.Library.Utility.Utility.NormalizeDateTimeToEpochSeconds(schedule.Time),
                LastRun = Duplicati.Library.Utility.Utility.NormalizeDateTimeToEpochSeconds(schedule.LastRun),
            };
        }

    }
}
