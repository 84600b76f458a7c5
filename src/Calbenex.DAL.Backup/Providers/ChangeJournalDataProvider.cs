/*
 * Keeps per-fileset change-journal state, one row per volume and journal, through the shared
 * connection. A fileset's rows are read with GetForFilesetAsync, added with CreateAsync, and later
 * advanced by UpdateAsync, which only moves NextUSN forward for the row matching fileset, volume
 * and journal.
 */
using Dapper;
using Calbenex.DAL.Backup.Entities;
using Calbenex.DAL.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for <see cref="ChangeJournalData"/>.
    /// </summary>
    internal class ChangeJournalDataProvider
    {
        private readonly IDbConnection _connection;

        public ChangeJournalDataProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Get for fileset.
        /// </summary>
        /// <param name="filesetId">Fileset ID.</param>
        /// <returns></returns>
        public async Task<IEnumerable<ChangeJournalData>> GetForFilesetAsync(long filesetId)
        {
            // FilesetID is only a filter here and is not in the select list, so that property
            // stays at its default on the returned objects.
            return await _connection.QueryAsync<ChangeJournalData>(
                @"SELECT ID, VolumeName, JournalID, NextUsn, ConfigHash FROM ChangeJournalData WHERE FilesetID = @FilesetID",
                param: new { FilesetID = filesetId }
            );
        }

        /// <summary>
        /// Insert one.
        /// </summary>
        /// <param name="changeJournalData">Change journal data to insert..</param>
        /// <returns></returns>
        public async Task<long> CreateAsync(ChangeJournalData changeJournalData)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO ChangeJournalData
                (FilesetID, VolumeName, JournalID, NextUSN, ConfigHash)
                VALUES (@FilesetID, @VolumeName, @JournalID, @NextUSN, @ConfigHash)
            ",
                param: changeJournalData
            );

            // The new row's ID is what GetLastInsertedRowId reports on this connection, so nothing
            // else may insert on it between these two calls.
            return await _connection.GetLastInsertedRowId();
        }

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="changeJournalData">Change journal data to update.</param>
        /// <returns></returns>
        public async Task UpdateAsync(ChangeJournalData changeJournalData)
        {
            // Only NextUSN changes; ConfigHash is left as stored. Every row with the same
            // FilesetID, VolumeName and JournalID is updated, and when none match the call
            // silently changes nothing.
            await _connection.ExecuteAsync(
                @"
                UPDATE ChangeJournalData
                SET NextUSN = @NextUSN
                WHERE FilesetID = @FilesetID
                    AND VolumeName = @VolumeName
                    AND JournalID = @JournalID
            ",
                param: changeJournalData
            );
        }
    }
}
