#region Dependencies

using Calbenex.DAL.Providers;
using Calbenex.Interfaces;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Calbenex.Interfaces.BusinessLayer.Validators;
using Calbenex.Interfaces.Database;
using System.Threading.Tasks;
using CalbeNex.BusinessLayer.Entities.Backups;

#endregion

namespace CalbeNex.BusinessLayer.Managers.Backups
{
    /// <summary>
    /// Backup manager class.
    /// It allows to store backups with their schedules.
    /// </summary>
    internal class BackupManager : IBackupManager
    {
        #region Fields

        private readonly IUnitOfWork _unitOfWork;

        #endregion

        #region Constructors

        public BackupManager(
            IApplicationSettings applicationSettings,
            IUnitOfWork unitOfWork,
            IValidator<IBackup> backupValidator,
            IValidator<ISchedule> scheduleValidator)
        {
            _unitOfWork = unitOfWork;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores a backup and, when given, its schedule, tagged with the new backup's ID.
        /// It opens no transaction: the caller holds one around it.
        /// </summary>
        /// <param name="backup">Backup to store.</param>
        /// <param name="schedule">Schedule of the backup, or null.</param>
        /// <returns><see cref="long"/> Id of the stored backup</returns>
        public async Task<long> DoAddAsync(IBackup backup, ISchedule schedule)
        {
            var backupId = await _unitOfWork.GetProvider<BackupProvider>().CreateAsync(backup);

            if (schedule != null)
            {
                var model = Schedule.MapTo(schedule);
                model.Tags = $"ID={backupId}";
                await _unitOfWork.GetProvider<ScheduleProvider>().CreateAsync(model);
            }

            return backupId;
        }

        #endregion
    }
}
