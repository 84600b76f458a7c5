/*
 * Reads and updates schedules. GetByBackupStatusAsync keeps schedules whose backup is enabled
 * unless false is passed, and UpdateAsync returns the number of rows changed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calbenex.Interfaces.BusinessLayer.Entities;

namespace Calbenex.Interfaces.BusinessLayer.Managers
{
    public interface IScheduleManager
    {
        Task<int> UpdateAsync(ISchedule schedule);
        Task<IEnumerable<ISchedule>> GetAsync();
        Task<IEnumerable<ISchedule>> GetByBackupStatusAsync(bool isBackupEnabled = true);
    }
}
