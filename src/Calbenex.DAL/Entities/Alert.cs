namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Alert table
    /// </summary>
    public class Alert
    {
        /// <summary>
        /// Identifier of the backup job associated with the given rule.
        /// </summary>
        public long BackupID { get; set; }

        /// <summary>
        /// Email address to which alert notifications are sent.
        /// </summary>
        public string Recipient { get; set; }

        /// <summary>
        /// String with a list of result codes for which the alert should be triggered
        /// </summary>
        public string TriggerLevels { get; set; }
    }
}
