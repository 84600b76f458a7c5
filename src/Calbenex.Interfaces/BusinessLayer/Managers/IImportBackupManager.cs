/*
 * Imports a backup from JSON text or from a built model and returns the new backup's ID.
 */
using System.Threading.Tasks;
using Calbenex.Interfaces.BusinessLayer.Entities.Backups;

namespace Calbenex.Interfaces.BusinessLayer.Managers
{
    public interface IImportBackupManager
    {
        Task<long> ImportFromJsonAsync(string json);
        Task<long> ImportAsync(IImportExportBackup model);
    }
}
