/*
 * Reads the filters stored for one backup, selected by the backup's ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calbenex.Interfaces.BusinessLayer.Entities;

namespace Calbenex.Interfaces.BusinessLayer.Managers
{
    public interface IFilterManager
    {
        Task<IEnumerable<IFilter>> GetAsync(long backupId);
    }
}
