/*
 * Maintains FilesetEntry rows, which tie a file ID and its last-modified value to a fileset.
 * Entries are added one at a time with CreateAsync, topped up from an earlier fileset with
 * CreateFromPreviousAsync, or removed by path with DeleteAsync.
 */
using Dapper;
using Calbenex.DAL.Backup.Entities;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for FilesetEntry.
    /// </summary>
    internal class FilesetEntryProvider
    {
        private readonly IDbConnection _connection;

        public FilesetEntryProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Create an entry.
        /// </summary>
        /// <param name="entry">Entry to create.</param>
        public async Task CreateAsync(FilesetEntry entry)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO FilesetEntry (FilesetID, FileID, Lastmodified)
                VALUES (@FilesetID, @FileID, @Lastmodified)
            ",
                param: entry
            );
        }

        /// <summary>
        /// Create from previous fileset.
        /// </summary>
        /// <param name="currentFilesetId">Current Fileset ID.</param>
        /// <param name="lastFilesetId">Last Fileset ID.</param>
        public async Task CreateFromPreviousAsync(long currentFilesetId, long lastFilesetId)
        {
            // Copies the last fileset's entries into the current one, keeping their Lastmodified.
            // File IDs already present in the current fileset are skipped, so entries written
            // earlier for this fileset win. DISTINCT drops exact duplicate rows. Run it after the
            // current fileset's own entries are inserted, or they would be duplicated later.
            await _connection.ExecuteAsync(
                @"
                INSERT INTO FilesetEntry
                (FilesetID, FileID, Lastmodified)
                SELECT @CurrentFilesetId AS FilesetID
                    , FileID
                    , Lastmodified
                FROM (
                    SELECT DISTINCT FilesetID
                        , FileID
                        , Lastmodified
                    FROM FilesetEntry
                    WHERE FilesetID = @LastFilesetId
                        AND FileID NOT IN (
                            SELECT FileID
                            FROM FilesetEntry
                            WHERE FilesetID = @CurrentFilesetId
                        )
                )
            ",
                param: new { CurrentFilesetId = currentFilesetId, LastFilesetId = lastFilesetId }
            );
        }

        /// <summary>
        /// Delete for path.
        /// </summary>
        /// <param name="filesetId">Filset iD.</param>
        /// <param name="path">Path to file.</param>
        public async Task DeleteAsync(long filesetId, string path)
        {
            // The path is matched against every File row regardless of prefix, so all files with
            // that path leave this fileset. Other filesets keep their entries, and the File rows
            // themselves stay.
            await _connection.ExecuteAsync(
                @"
                DELETE FROM FilesetEntry
                WHERE FilesetID = @FilesetId
                    AND FileID IN (
                        SELECT ID
                        FROM File
                        WHERE Path = @Path
                    )
            ",
                param: new { FilesetId = filesetId, Path = path }
            );
        }
    }
}
