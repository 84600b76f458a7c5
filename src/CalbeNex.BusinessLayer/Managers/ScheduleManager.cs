/*
 * Manages schedules through a ScheduleProvider obtained from the unit of work. It maps ISchedule
 * values to Schedule models on the way in and maps provider rows back on the way out. Updates run
 * inside a transaction begun on that unit of work: it is committed on success and rolled back on
 * any failure. Reads use no transaction and only map the provider's result.
 */
#region Dependencies

using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Calbenex.Interfaces.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calbenex.DAL.Providers;
using CalbeNex.BusinessLayer.Entities.Backups;

#endregion

namespace CalbeNex.BusinessLayer.Managers
{
    
    /// <summary>
    /// Schedule manager class.
    /// It allows to handle all operations to manage schedules.
    /// </summary>
    internal class ScheduleManager : IScheduleManager
    {

        #region Fields

        private readonly ScheduleProvider _scheduleProvider;

        private readonly IUnitOfWork _unitOfWork;

        #endregion
        
        
        #region Constructors

        /// <summary>
        /// Takes the provider from the same unit of work whose transactions UpdateAsync opens, so
        /// the update runs inside that transaction.
        /// </summary>
        public ScheduleManager(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
            _scheduleProvider = unitOfWork.GetProvider<ScheduleProvider>();
        }

        #endregion
        
        
        #region Methods
        
        /// <summary>
        /// Updates the specified schedule.
        /// </summary>
        /// <param name="schedule">Schedule to update.</param>
        /// <returns>Schedule update result.</returns>
        public async Task<int> UpdateAsync(ISchedule schedule)
        {
            var transaction = _unitOfWork.BeginTransaction();
            // Records a successful commit, so the finally block rolls back when mapping, the
            // provider update or Commit itself throws, and never after a commit.
            var committed = false;

            try
            {    
                var model = Schedule.MapTo(schedule);
                var result = await _scheduleProvider.UpdateAsync(model);
                
                
                // Commits before returning, so the caller gets the provider's result only for a
                // change that has been committed.
                transaction.Commit();
                committed = true;

                return result;
            }
            finally
            {
                // The exception that caused the rollback still propagates once the rollback has
                // run.
                if (!committed)
                {
                    transaction.Rollback();    
                }
            }
        }

        /// <summary>
        /// Gets all available schedules.
        /// </summary>
        /// <returns>Schedules</returns>
        public async Task<IEnumerable<ISchedule>> GetAsync()
        {
            return Schedule.MapFrom(await _scheduleProvider.GetAsync());
        }
        
        /// <summary>
        /// Gets backup schedule depending on its status.
        /// </summary>
        /// <param name="isBackupEnabled">If true, gets enabled schedules. Default value is true.</param>
        /// <returns></returns>
        public async Task<IEnumerable<ISchedule>> GetByBackupStatusAsync(bool isBackupEnabled = true)
        {
            // The default of true returns schedules of enabled backups; false returns the others.
            return Schedule.MapFrom(await _scheduleProvider.GetByBackupStatusAsync(isBackupEnabled));
        }
        
        #endregion
    }
}
