/*
 * A stored notification. Type, text and reference fields are settable, while ID, Timestamp,
 * HasBeenSeen and IsArchieved are read-only here and change only through the notification
 * manager's calls.
 */
using System;
using Calbenex.Entity.Serialization;

namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    public interface INotification
    {
        long ID { get; }
        NotificationType Type { get; set; }
        string Title { get; set; }
        string Message { get; set; }
        string Exception { get; set; }
        string BackupID { get; set; }
        string Action { get; set; }
        DateTime Timestamp { get; }
        string LogEntryID { get; set; }
        string MessageID { get; set; }
        string MessageLogTag { get; set; }
        bool HasBeenSeen { get; }
        bool IsArchieved { get; }
    }
}
