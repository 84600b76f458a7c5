/*
 * Reads and writes server and global backup settings, and keeps an SSH key. StoreSshKey returns a
 * path, and GetSshKey reads the key back through the ssh-keyfile global setting.
 * SetServerSettingAsync overwrites an existing name; value and filter default to empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calbenex.Interfaces.BusinessLayer.Entities;

namespace Calbenex.Interfaces.BusinessLayer.Managers
{
    public interface IServerSettingsManager
    {
        Task<IEnumerable<ISetting>> GetAsync(long backupId);
        Task<string> GetServerSettingAsync(string name);
        Task<string> GetGlobalBackupSettingAsync(string name);
        Task<string> StoreSshKey(string sshKey);
        Task<string> GetSshKey();
        Task<int> SetServerSettingAsync(string name, string value = "", string filter = "");
    }
}
