using Calbenex.Entity.Serialization;

namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Notification table
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Identifier of the notification
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Notification type
        /// </summary>
        public NotificationType Type { get; set; }

        /// <summary>
        /// Notification title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Notification message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Notification exception
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Identifier of the related backup, if any
        /// </summary>
        public string BackupID { get; set; }

        /// <summary>
        /// Notification action to be performed
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Notification timestamp for creation
        /// </summary>
        public long Timestamp { get; set; }

        /// <summary>
        /// Identifier of the Log record 
        /// </summary>
        public string LogEntryID { get; set; }

        /// <summary>
        /// Identifier of the message, to use with translations
        /// </summary>
        public string MessageID { get; set; }

        /// <summary>
        /// Log tag of the message
        /// </summary>
        public string MessageLogTag { get; set; }

        /// <summary>
        /// Shows whether the user has seen the notification
        /// </summary>
        public bool HasBeenSeen { get; set; }

        /// <summary>
        /// Indicates whether the notification has been archieved
        /// </summary>
        public bool IsArchieved { get; set; }
    }
}
