using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.Interfaces.Database;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// DataAccess provider for the Source entity
    /// </summary>
    public class SourceProvider : IProvider<Source>
    {
        /// <summary>
        /// This connection is shared and must already be open; the provider does not own it.
        /// </summary>
        private readonly IDbConnection _connection;

        /// <summary>
        /// Constructs a new instance of the <see cref="SourceProvider"/> class
        /// </summary>
        /// <param name="connection"><see cref="IDbConnection"/> instance with an already established connection to the database</param>
        public SourceProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Retrieves all the source-related rows from the database
        /// </summary>
        /// <returns>Collection of <see cref="Source"/> objects</returns>
        public async Task<IEnumerable<Source>> GetAsync()
        {
            // Returns the paths of every backup job; callers group them by BackupID.
            var sources = await _connection.QueryAsync<Source>(@"SELECT BackupID, Path FROM Source");

            return sources.ToList();
        }

        /// <summary>
        /// Retrieves a source-related row from the database, based on its associated Backup ID
        /// </summary>
        /// <param name="backupId">Row Identifier to base the query</param>
        /// <returns>Collection of <see cref="Source"/> objects</returns>
        public async Task<IEnumerable<Source>> GetAsync(long backupId)
        {
            const string query = @"SELECT BackupID, Path FROM Source WHERE BackupID = @BackupId";

            var sources = await _connection.QueryAsync<Source>(query, new { BackupId = backupId });

            return sources.ToList();
        }

        /// <summary>
        /// Inserts strings with the associated Backup ID
        /// </summary>
        /// <param name="backupId">Identifier of the backup related to the sources to be created</param>
        /// <param name="sources">Collection of string paths to be added to a backup job</param>
        /// <returns>Number of affected rows in the database</returns>
        public async Task<int> CreateAsync(long backupId, IEnumerable<string> sources)
        {
            // Each path becomes one row under backupId; duplicate paths are inserted as separate
            // rows by this code.
            var rows = sources.Select(s => new Source
            {
                BackupID = backupId,
                Path = s
            });

            // Runs once per path and returns the total row count, so an empty collection gives 0.
            return await _connection.ExecuteAsync(@"INSERT INTO Source (BackupID, Path) VALUES (@BackupID, @Path)", rows);
        }

        /// <summary>
        /// Deletes rows of the given Backup ID sources
        /// </summary>
        /// <param name="backupId">Row Identifier to base the deletion</param>
        /// <returns>Number of affected rows in the database</returns>
        public async Task<int> DeleteAsync(long backupId)
        {
            // Deletes every source path of the job, so replacing sources means calling this and
            // then CreateAsync.
            const string query = @"DELETE FROM Source WHERE BackupID=@BackupID";

            return await _connection.ExecuteAsync(query, new { BackupID = backupId });
        }
    }
}
