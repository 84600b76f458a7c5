/*
 * Stores, reads, archives, marks as seen and deletes notifications. Reads skip archived ones
 * unless retrieveArchived is true; AddAsync returns the new ID and DeleteAsync a row count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calbenex.Interfaces.BusinessLayer.Entities;

namespace Calbenex.Interfaces.BusinessLayer.Managers
{
    public interface INotificationManager
    {
        Task<INotification> GetAsync(long id, bool retrieveArchived = false);
        Task<IEnumerable<INotification>> GetAllAsync(bool retrieveArchived = false);
        Task<long> AddAsync(INotification notification);
        Task ArchiveAsync(long id);
        Task MarkAsSeenAsync(long id);
        Task<int> DeleteAsync(long id);
    }
}
