using Calbenex.Interfaces.BusinessLayer.Entities;

namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the ErrorLog table
    /// </summary>
    public class ErrorLog : IErrorLog
    {
        /// <summary>
        /// Identifier of the backup job where the log entry originates, or 0 for the server log.
        /// </summary>
        public long BackupID { get; set; }

        /// <summary>
        /// The message of a log entry
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The attached exception of a log entry
        /// </summary>
        public string? Exception { get; set; }

        /// <summary>
        /// The timestamp of a log entry
        /// </summary>
        public string Timestamp { get; set; }
    }
}
