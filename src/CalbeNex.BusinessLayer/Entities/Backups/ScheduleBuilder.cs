/*
 * Fills a single Schedule instance, created along with the builder, through chained setters that
 * each return the builder. Build returns that same instance, so later setter calls change a
 * schedule already built and repeated Build calls share it. Fields that are never set keep their
 * defaults, so Tags stays null.
 */
using Calbenex.Interfaces.BusinessLayer.Entities;
using System;

namespace CalbeNex.BusinessLayer.Entities.Backups
{
    public class ScheduleBuilder
    {
        ISchedule _schedule = new Schedule();

        public ScheduleBuilder ID(long id)
        {
            _schedule.ID = id;
            return this;
        }

        public ScheduleBuilder Tags(string[] tags)
        {
            _schedule.Tags = tags;
            return this;
        }

        public ScheduleBuilder Time(DateTime time)
        {
            _schedule.Time = time;
            return this;
        }

        public ScheduleBuilder Repeat(string repeat)
        {
            _schedule.Repeat = repeat;
            return this;
        }

        public ScheduleBuilder LastRun(DateTime lastRun)
        {
            _schedule.LastRun = lastRun;
            return this;
        }

        public ScheduleBuilder Rule(string rule)
        {
            _schedule.Rule = rule;
            return this;
        }

        public ISchedule Build()
        {
            return _schedule;
        }
    }
}
