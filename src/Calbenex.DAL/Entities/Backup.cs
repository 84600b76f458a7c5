using System.Collections.Generic;

namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Backup table
    /// </summary>
    public class Backup
    {
        /// <summary>
        /// Backup job identifier
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Backup job name
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Backup job description
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// String of Tags to be scheduled
        /// </summary>
        public string? Tags { get; set; }

        /// <summary>
        /// Destination URL for the backup job
        /// </summary>
        public string? TargetURL { get; set; }

        /// <summary>
        /// Path where the database for this backup is located
        /// </summary>
        public string? DBPath { get; set; }

        /// <summary>
        /// Whether this backup job is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Sources for the backup job
        /// </summary>
        public virtual IEnumerable<Source>? Sources { get; set; }

        /// <summary>
        /// Alerts for the backup job
        /// </summary>
        public virtual IEnumerable<Alert>? Alerts { get; set; }

        /// <summary>
        /// Settings for the backup job
        /// </summary>
        public virtual IEnumerable<Setting>? Settings { get; set; }

        /// <summary>
        /// Filters for the backup job
        /// </summary>
        public virtual IEnumerable<Filter>? Filters { get; set; }

        /// <summary>
        /// Metadata for the backup job
        /// </summary>
        public virtual IEnumerable<Metadata>? Metadata { get; set; }
    }
}
