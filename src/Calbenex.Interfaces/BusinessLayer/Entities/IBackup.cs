using System.Collections.Generic;

namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    /// <summary>
    /// A backup job with its sources, settings, filters, metadata and alerts.
    /// </summary>
    public interface IBackup
    {
        string Name { get; }
        string Description { get; }
        string[] Tags { get; }
        string TargetURL { get; set; }
        string DBPath { get; set; }
        bool Enabled { get; set; }
        string[] Sources { get; }
        IEnumerable<IAlert> Alerts { get; }
        ICollection<ISetting> Settings { get; }
        IFilter[] Filters { get; }
        IDictionary<string, string> Metadata { get; }
    }
}
