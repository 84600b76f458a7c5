/*
 * A backup schedule. AllowedDays is read-only; the tests show it is derived from the Rule text.
 */
using System;

namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    public interface ISchedule
    {
        long ID { get; set; }
        string[] Tags { get; set; }
        DateTime Time { get; set; }
        string Repeat { get; set; }
        DateTime LastRun { get; set; }
        string Rule { get; set; }
        DayOfWeek[] AllowedDays { get; }
    }
}
