/*
 * Reads and writes settings through SettingProvider, wrapping provider rows in Setting models. It
 * also keeps a single SSH key in a file. StoreSshKey only writes the file and returns its path.
 * GetSshKey later finds the file through the global backup setting SSH_KEY_FILEPATH, so a caller
 * must save the returned path under that setting between the two calls.
 */
#region Dependencies

using Calbenex.DAL.Providers;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Managers;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalbeNex.BusinessLayer.Entities.Backups;
using CalbeNex.BusinessLayer.Entities.Backups.Enums;
using System.IO;
using Duplicati.Library.Utility;
using System;

#endregion

namespace CalbeNex.BusinessLayer.Managers
{
    
    /// <summary>
    /// Server settings manager class.
    /// It allows to handle all operations on settings.
    /// </summary>
    public class ServerSettingsManager : IServerSettingsManager
    {
        #region Fields
        
        /// <summary>
        /// The file name is fixed, so each StoreSshKey call overwrites the key saved by the
        /// previous one.
        /// </summary>
        private const string SSH_KEY_FILENAME = "sshkeyfile";
        
        private readonly SettingProvider _settingProvider;
        
        #endregion
        
        #region Constructors

        public ServerSettingsManager(SettingProvider settingProvider)
        {
            _settingProvider = settingProvider;
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Gets the settings associated with a backup.
        /// </summary>
        /// <param name="backupId">Id of the backup.</param>
        /// <returns>Backup settings.</returns>
        public async Task<IEnumerable<ISetting>> GetAsync(long backupId)
        {
            return Setting.MapFrom(await _settingProvider.GetAsync(backupId));
        }

        /// <summary>
        /// Gets a server setting with its name.
        /// </summary>
        /// <param name="name">Name of the server setting.</param>
        /// <returns>The wanted server setting value.</returns>
        public Task<string> GetServerSettingAsync(string name)
        {
            // Returns the provider's task without awaiting it, so its result and faults pass
            // through unchanged.
            return _settingProvider.GetServerSettingAsync(name);
        }
        
        /// <summary>
        /// Gets a backup setting with its name.
        /// </summary>
        /// <param name="name">Name of the backup setting.</param>
        /// <returns>The wanted server setting value.</returns>
        public async Task<string> GetGlobalBackupSettingAsync(string name)
        {
            return await _settingProvider.GetGlobalBackupSettingAsync(name);
        }

        /// <summary>
        /// Stores in a file the ssh key for a backup.
        /// </summary>
        /// <param name="sshKey">The backup ssh key to store.</param>
        /// <returns>The backup ssh key file path.</returns>
        public Task<string> StoreSshKey(string sshKey)
        {
            // The folder is whatever Utility.Paths.GetWritableLocation returns for an empty
            // argument.
            var filePath = Path.Combine(Utility.Paths.GetWritableLocation(""), SSH_KEY_FILENAME);
            // The write is synchronous and the method is not async, so I/O errors are thrown
            // directly from the call instead of through the returned task.
            File.WriteAllText(filePath, sshKey);
            
            return Task.FromResult(filePath);
        }
        
        /// <summary>
        /// Gets the backup ssh key as string content.
        /// </summary>
        /// <returns>The wanted backup ssh key.</returns>
        public async Task<string> GetSshKey()
        {
            var sshKeyPath = await _settingProvider.GetGlobalBackupSettingAsync(Settings.SSH_KEY_FILEPATH);
            
            // A null or empty stored path means no key has been stored, and then no file is read.
            if (string.IsNullOrEmpty(sshKeyPath))
            {
                return null;
            }
            
            try
            {
                return File.ReadAllText(sshKeyPath);
            }
            catch (Exception e)
            {
                throw new ArgumentException(string.Format("Could not read ssh-key from file with path: {0}", sshKeyPath), e);
            }
        }
        
        /// <summary>
        /// Save a server setting
        /// </summary>
        /// <param name="name">Name of the server setting.</param>
        /// <param name="value">Value of the setting</param>
        /// <param name="filter">Filter of the setting</param>
        /// <returns>The result of the save which is the number of lines updated.</returns>
        public async Task<int> SetServerSettingAsync(string name, string value = "", string filter = "")
        {
            // With only a name given, the setting is saved with an empty value and an empty
            // filter.
            var setting = new Setting
            {
                Name = name,
                Value = value,
                Filter = filter
            };
            
            return await _settingProvider.SetServerSettingAsync(setting);
        }

        #endregion

    }
}
