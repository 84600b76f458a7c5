namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Log table
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Identifier of the backup job where the log entry originates, or 0 for the server log.
        /// </summary>
        public long BackupID { get; set; }

        /// <summary>
        /// A descriptive name of the operation that occurred (Backup, Restore, etc.)
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Date and time for when the operation was started
        /// </summary>
        public string Start { get; set; }

        /// <summary>
        /// Date and time for when the operation was finished
        /// </summary>
        public string Finish { get; set; }

        /// <summary>
        /// The result of the backup operation
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// The suggested icon to represent the status
        /// </summary>
        public string SuggestedIcon { get; set; }
    }
}
