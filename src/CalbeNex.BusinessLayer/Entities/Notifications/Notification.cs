/*
 * Carries a notification and converts it between the database entity and the business layer.
 * MapFrom and MapTo copy every field one to one except Timestamp, which is read from the stored
 * integer through Timeparser and written back as epoch seconds. MapTo accepts any INotification,
 * so objects from NotificationBuilder can be stored directly.
 */
using Duplicati.Library.Utility;
using Calbenex.Entity.Serialization;
using Calbenex.Interfaces.BusinessLayer.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using DAL = Calbenex.DAL;

namespace CalbeNex.BusinessLayer.Entities.Notifications
{
    internal class Notification : INotification
    {

        public long ID { get; set; }
        public NotificationType Type { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Holds exception text rather than an exception object; NotificationBuilder stores either
        /// ToString() output or an empty string.
        /// </summary>
        public string Exception { get; set; }
        public string BackupID { get; set; }
        public string Action { get; set; }
        public DateTime Timestamp { get; set; }
        public string LogEntryID { get; set; }
        public string MessageID { get; set; }
        public string MessageLogTag { get; set; }
        public bool HasBeenSeen { get; set; }
        public bool IsArchieved { get; set; }


        public static Notification MapFrom(DAL.Entities.Notification model)
        {
            return new Notification()
            {
                ID = model.ID,
                Type = model.Type,
                Title = model.Title,
                Message = model.Message,
                Exception = model.Exception,
                BackupID = model.BackupID,
                Action = model.Action,
                Timestamp = Timeparser.Int64ToDateTime(model.Timestamp),
                LogEntryID = model.LogEntryID,
                MessageID = model.MessageID,
                MessageLogTag = model.MessageLogTag,
                HasBeenSeen = model.HasBeenSeen,
                IsArchieved = model.IsArchieved,
          
            };

        }

        /// <summary>
        /// Builds a new entity, so the caller's notification is left unchanged. The ID is copied as
        /// is, including the -1 that a builder sets by default.
        /// </summary>
        public static DAL.Entities.Notification MapTo(INotification notification)
        {
            return new DAL.Entities.Notification()
            {
                ID = notification.ID,
                Type = notification.Type,
                Title = notification.Title,
                Message = notification.Message,
                Exception = notification.Exception,
                BackupID = notification.BackupID,
                Action = notification.Action,
                Timestamp = Duplicati.Library.Utility.Utility.NormalizeDateTimeToEpochSeconds(notification.Timestamp),
                LogEntryID = notification.LogEntryID,
                MessageID = notification.MessageID,
                MessageLogTag = notification.MessageLogTag,
                HasBeenSeen = notification.HasBeenSeen,
                IsArchieved = notification.IsArchieved,
            };
        }

        /// <summary>
        /// Lazy: rows are mapped only when enumerated, and mapped again on each enumeration.
        /// </summary>
        public static IEnumerable<Notification> MapFrom(IEnumerable<DAL.Entities.Notification> dbModels)
        {
            return dbModels.Select(MapFrom);
        }

    }
}
