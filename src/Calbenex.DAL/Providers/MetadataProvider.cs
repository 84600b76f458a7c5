using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.Interfaces.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// Provides access to the stored backup metadata.
    /// </summary>
    /// <seealso cref="Calbenex.Interfaces.Database.IProvider{Calbenex.DAL.Entities.Metadata}" />
    public class MetadataProvider : IProvider<Metadata>
    {
        /// <summary>
        /// The connection
        /// </summary>
        private readonly IDbConnection _connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataProvider" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public MetadataProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Metadata>> GetAsync()
        {
            // ToList runs the query fully before returning, so callers get a materialized list
            // rather than a lazily read sequence tied to the open connection.
            return (await _connection.QueryAsync<Metadata>(
                "SELECT BackupID, \"Name\", \"Value\" FROM Metadata")
                .ConfigureAwait(false)).ToList();
        }

        /// <summary>
        /// Gets the specified backup identifier.
        /// </summary>
        /// <param name="backupId">The backup identifier.</param>
        /// <returns></returns>
        public async Task<IEnumerable<Metadata>> GetAsync(long backupId)
        {
            // Returns an empty list, not null, when the backup has no metadata rows.
            return (await _connection.QueryAsync<Metadata>(
                "SELECT BackupID, \"Name\", \"Value\" FROM Metadata WHERE BackupID = @BackupId",
                new { BackupId = backupId })
            .ConfigureAwait(false)).ToList();
        }

        /// <summary>
        /// Adds the asynchronous.
        /// </summary>
        /// <param name="backupId">The backup identifier.</param>
        /// <param name="metadata">The metadata.</param>
        /// <returns></returns>
        public async Task<int> CreateAsync(long backupId, IDictionary<string, string> metadata)
        {
            // Each dictionary entry becomes one row; keys are unique within the dictionary, so one
            // call never inserts the same Name twice for a backup.
            var metadataEntries = metadata.Select(s => new Metadata() { BackupID = backupId, Name = s.Key, Value = s.Value });

            // Dapper runs the INSERT once per element of the sequence, and the result is the
            // summed row count; an empty dictionary executes nothing and returns 0.
            return await _connection.ExecuteAsync(
                    "INSERT INTO Metadata (BackupID, \"Name\", \"Value\") VALUES (@BackupID, @Name, @Value)", metadataEntries) 
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the specified backup identifier.
        /// </summary>
        /// <param name="backupId">The backup identifier.</param>
        /// <returns></returns>
        public async Task<int> DeleteAsync(long backupId)
        {
            // Removes every metadata row of the backup and returns how many were deleted, 0 when
            // none existed.
            return await _connection.ExecuteAsync(
                "DELETE FROM Metadata WHERE BackupID=@BackupID", 
                new { BackupID = backupId })
                .ConfigureAwait(false);
        }
    }
}
