using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.Database;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// DataAccess provider for the Setting entity
    /// </summary>
    public class SettingProvider : IProvider<Setting>
    {
        /// <summary>
        /// All queries run on this shared connection, which the constructor expects to be open
        /// already; the provider never opens, closes or disposes it.
        /// </summary>
        private readonly IDbConnection _connection;

        /// <summary>
        /// Represents the row ID for the common server settings
        /// </summary>
        public const long SERVER_SETTINGS_ID = -2;

        /// <summary>
        /// Represent the row ID for the common backup settings
        /// </summary>
        public const long GLOBAL_BACKUP_SETTINGS_ID = -1;

        /// <summary>
        /// Name and Value are quoted so SQLite reads them as column names rather than keywords;
        /// queries in this class append WHERE clauses to this text.
        /// </summary>
        private const string SELECT_COMMON_QUERY = @"SELECT BackupID, Filter, ""Name"", ""Value"" FROM Option";

        private const string DELETE_COMMON_QUERY = @"DELETE FROM Option WHERE BackupID=@BackupID";

        /// <summary>
        /// Constructs a new instance of the <see cref="SettingProvider"/> class
        /// </summary>
        /// <param name="connection"><see cref="IDbConnection"/> instance with an already established connection to the database</param>
        public SettingProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Retrieves all the backup-related settings in the database
        /// </summary>
        /// <returns>Collection of <see cref="Setting"/> objects</returns>
        public async Task<IEnumerable<Setting>> GetAsync()
        {
            // Returns every row, including the server settings (-2) and global backup settings
            // (-1), not only per-job ones.
            var settings = await _connection.QueryAsync<Setting>(SELECT_COMMON_QUERY);

            // Materialises the result so callers can enumerate it more than once without rerunning
            // the query.
            return settings.ToList();
        }

        /// <summary>
        /// Retrieves all the settings for the given Backup ID
        /// </summary>
        /// <param name="backupId">Identifier of the backup associated with the required settings</param>
        /// <returns>Collection of <see cref="Setting"/> objects, associated with the given ID</returns>
        public async Task<IEnumerable<Setting>> GetAsync(long backupId)
        {
            const string query = SELECT_COMMON_QUERY + " WHERE BackupID = @BackupId";

            var settings = await _connection.QueryAsync<Setting>(query, new { BackupId = backupId });

            return settings.ToList();
        }

        /// <summary>
        /// Retrieves a server setting from the database, using the input parameters
        /// </summary>
        /// <param name="name">Name of the setting</param>
        /// <returns>Associated value of the setting</returns>
        public async Task<string?> GetServerSettingAsync(string name)
        {
            const string query = SELECT_COMMON_QUERY + " WHERE BackupID = @BackupId AND \"Name\" = @Name";

            // Takes the first matching row if several share the name; when none matches, the
            // setting is null and so is the returned value.
            var setting = await _connection.QueryFirstOrDefaultAsync<Setting>(query, new { BackupId = SERVER_SETTINGS_ID, Name = name });

            return setting?.Value;
        }

        /// <summary>
        /// Retrieves a global setting from the database
        /// </summary>
        /// <param name="name">Name of the setting</param>
        /// <returns>Associated value of the setting</returns>
        public async Task<string?> GetGlobalBackupSettingAsync(string name)
        {
            const string query = SELECT_COMMON_QUERY + " WHERE BackupID = @BackupId AND \"Name\" = @Name";

            var setting = await _connection.QueryFirstOrDefaultAsync<Setting>(query, new { BackupId = GLOBAL_BACKUP_SETTINGS_ID, Name = name });

            return setting?.Value;
        }

        /// <summary>
        /// Updates the given setting in the database. If it does not exist, the setting is created instead
        /// </summary>
        /// <param name="setting">Setting to be updated in the database</param>
        /// <returns>Number of affected rows in the database</returns>
        public async Task<int> SetServerSettingAsync(ISetting setting)
        {
            // A delete followed by an insert stands in for an upsert, since every row with this
            // name goes first. The two statements share no transaction, so a failed insert leaves
            // the setting deleted.
            await _connection.ExecuteAsync("DELETE FROM Option WHERE BackupID=@BackupID AND \"Name\" = @Name", new { BackupID = SERVER_SETTINGS_ID, setting.Name });
            // The returned count covers only the insert, so a successful call gives 1 whether or
            // not the setting existed before.
            return await CreateAsync(SERVER_SETTINGS_ID, new[] { setting });
        }

        /// <summary>
        /// Creates the associated value to the given <see cref="Setting"/> object along with its BackupID
        /// </summary>
        /// <param name="backupId">Identifier of the backup related to the settings</param>
        /// <param name="settings">Collection of settings associated with the given backup to create</param>
        /// <returns>Number of affected rows in the database</returns>
        public async Task<int> CreateAsync(long backupId, IEnumerable<ISetting> settings)
        {
            // Every row is stamped with the given backupId, ignoring any BackupID carried by the
            // input; Filter, Name and Value are copied as they are.
            var rows = settings.Select(s => new Setting
            {
                BackupID = backupId,
                Filter = s.Filter,
                Name = s.Name,
                Value = s.Value
            });

            // Dapper runs the insert once per element and adds up the counts, so three settings
            // give 3 and an empty collection gives 0 with no statement run.
            return await _connection.ExecuteAsync("INSERT INTO Option (BackupID, Filter, \"Name\", \"Value\") VALUES (@BackupID, @Filter, @Name, @Value)", rows);
        }

        /// <summary>
        /// Deletes the associated value to the given <see cref="Setting"/> object along with its BackupID
        /// </summary>
        /// <param name="backupId">Identifier of the backup related to the settings</param>
        /// <returns>Number of affected rows in the database</returns>
        public async Task<int> DeleteAsync(long backupId)
        {
            // Removes every setting row for this id, whatever its Filter; passing
            // SERVER_SETTINGS_ID or GLOBAL_BACKUP_SETTINGS_ID clears the shared rows.
            return await _connection.ExecuteAsync(DELETE_COMMON_QUERY, new { BackupID = backupId });
        }
    }
}
