/*
 * Assembles a notification through chained setters that each change one shared instance and return
 * the builder, and Build hands back that instance. The instance starts with ID -1, HasBeenSeen
 * false and a UTC timestamp taken when the builder is constructed, not when Build is called.
 */
using Calbenex.Entity.Serialization;
using Calbenex.Interfaces.BusinessLayer.Entities;
using System;

namespace CalbeNex.BusinessLayer.Entities.Notifications
{
    public class NotificationBuilder
    {
        INotification _notification = new Notification
        {
            ID = -1,
            HasBeenSeen = false,
            Timestamp = DateTime.UtcNow,
        };

        public NotificationBuilder Title(string title)
        {
            _notification.Title = title;
            return this;
        }

        public NotificationBuilder Type(NotificationType type)
        {
            _notification.Type = type;
            return this;
        }

        /// <summary>
        /// Parses the name so that it matches in any letter case. A numeric string is also accepted
        /// and converted by value, and any other text throws ArgumentException without changing the
        /// notification.
        /// </summary>
        public NotificationBuilder Type(string type)
        {
            if (Enum.TryParse(type, true, out NotificationType notificationType))
            {
                _notification.Type = notificationType;
            }
            else
            {
                throw new ArgumentException("Invalid notification type", nameof(type));
            }
            return this;
        }

        public NotificationBuilder Message(string message)
        {
            _notification.Message = message;
            return this;
        }

        public NotificationBuilder Exception(Exception exception)
        {
            // A null exception becomes an empty string; otherwise ToString() keeps the type,
            // message and stack trace together.
            _notification.Exception = exception == null ? "" : exception.ToString();
            return this;
        }

        public NotificationBuilder BackupID(string backupId)
        {
            _notification.BackupID = backupId;
            return this;
        }

        public NotificationBuilder Action(string action)
        {
            _notification.Action = action;
            return this;
        }

        public NotificationBuilder LogEntryId(string logEntryId)
        {
            _notification.LogEntryID = logEntryId;
            return this;
        }

        public NotificationBuilder MessageID(string messageId)
        {
            _notification.MessageID = messageId;
            return this;
        }

        public NotificationBuilder MessageLogTag(string messageLogTag)
        {
            _notification.MessageLogTag = messageLogTag;
            return this;
        }

        /// <summary>
        /// IsArchieved is never set here and stays false.
        /// </summary>
        public INotification Build()
        {
            return _notification;
        }
    }
}
