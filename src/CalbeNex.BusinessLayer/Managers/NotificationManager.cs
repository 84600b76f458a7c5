/*
 * Business-side access to stored notifications, mapping between provider records and INotification
 * through Notification.MapFrom and MapTo. Reads, archiving, marking as seen and deletion go
 * straight to the provider. Adding also sets a server-wide unacknowledged flag for an error or a
 * warning through the server settings manager.
 */
#region Dependencies

using Calbenex.DAL.Providers;
using Calbenex.Entity.Serialization;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Calbenex.Interfaces.Database;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalbeNex.BusinessLayer.Entities.Backups.Enums;
using CalbeNex.BusinessLayer.Entities.Notifications;

#endregion

namespace CalbeNex.BusinessLayer.Managers
{
    /// <summary>
    /// Notification manager class.
    /// It allows to handle all operations on notifications.
    /// </summary>
    internal class NotificationManager : INotificationManager
    {
        #region Fields

        private readonly NotificationProvider _notificationProvider;

        private readonly IServerSettingsManager _serverSettingsManager;

        #endregion

        #region Constructors

        public NotificationManager(IUnitOfWork unitOfWork, IServerSettingsManager serverSettingsManager)
        {
            // The provider comes from the unit of work, so it uses that unit's database access.
            _notificationProvider = unitOfWork.GetProvider<NotificationProvider>();
            _serverSettingsManager = serverSettingsManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The tests show that an archived notification is found only with retrieveArchived true,
        /// and that a missing ID throws InvalidOperationException.
        /// </summary>
        public async Task<INotification> GetAsync(long id, bool retrieveArchived = false)
        {
            return Notification.MapFrom(await _notificationProvider.GetAsync(id, retrieveArchived));
        }

        public async Task<IEnumerable<INotification>> GetAllAsync(bool retrieveArchived = false)
        {
            return Notification.MapFrom(await _notificationProvider.GetAllAsync(retrieveArchived));
        }

        /// <summary>
        /// Stores a notification; an error or a warning also marks the server as having one
        /// that is not acknowledged yet.
        /// </summary>
        /// <param name="notification">Notification to store.</param>
        /// <returns>Id of the stored notification.</returns>
        public async Task<long> AddAsync(INotification notification)
        {
            // The row is stored first and the flag set afterwards, in separate calls with no
            // shared transaction here.
            var id = await _notificationProvider.AddAsync(Notification.MapTo(notification));

            // Only Error and Warning set a flag, each under its own key with the value "true";
            // other types store nothing more. No flag is ever cleared by this class.
            if (notification.Type == NotificationType.Error)
            {
                await _serverSettingsManager.SetServerSettingAsync(Settings.UNACKED_ERROR, "true");
            }
            else if (notification.Type == NotificationType.Warning)
            {
                await _serverSettingsManager.SetServerSettingAsync(Settings.UNACKED_WARNING, "true");
            }

            return id;
        }

        public Task ArchiveAsync(long id)
        {
            return _notificationProvider.ArchiveAsync(id);
        }

        public Task MarkAsSeenAsync(long id)
        {
            return _notificationProvider.MarkAsSeenAsync(id);
        }

        /// <summary>
        /// Returns the provider's count of deleted rows; the tests expect 1 for an existing ID.
        /// </summary>
        public Task<int> DeleteAsync(long id)
        {
            return _notificationProvider.DeleteAsync(id);
        }

        #endregion
    }
}
