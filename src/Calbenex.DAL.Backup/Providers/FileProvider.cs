/*
 * Runs read-only queries against the File table through the shared connection. It counts files in
 * one fileset that are new compared with another fileset, or whose metadata changed, each limited
 * to a single content blockset ID. GetFirstAsync returns the file with the longest path.
 */
using Dapper;
using Calbenex.DAL.Backup.Entities.views;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for <see cref="vFile"/>.
    /// </summary>
    internal class FileProvider
    {
        private readonly IDbConnection _connection;

        public FileProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Return first file.
        /// </summary>
        /// <returns></returns>
        public async Task<vFile> GetFirstAsync()
        {
            // Ordering by path length descending means the file with the longest path comes back;
            // ties are in no set order, and an empty table gives null.
            return await _connection.QueryFirstOrDefaultAsync<vFile>(
                @"SELECT ID, ""Path"", BlocksetID, MetadataID FROM ""File"" ORDER BY LENGTH(""Path"") DESC LIMIT 1"
            );
        }

        /// <summary>
        /// File count.
        /// </summary>
        /// <param name="filesetId">Fileset ID to compare to.</param>
        /// <param name="blocksetId">Blockset ID to compare to.</param>
        /// <param name="comparedFilesetId">Fileset ID to compare against.</param>
        /// <returns></returns>
        public async Task<long> CompareCountAsync(long filesetId, long blocksetId, long comparedFilesetId)
        {
            // Counts files in filesetId with the given blockset whose path appears nowhere in
            // comparedFilesetId. Example: fileset 5 holds /a and /b, fileset 4 holds /a, so the
            // count is 1.
            return await _connection.QueryFirstOrDefaultAsync<long>(
                @"
                SELECT COUNT(*)
                FROM File
                INNER JOIN FilesetEntry
                    ON File.ID = FilesetEntry.FileID
                WHERE FilesetEntry.FilesetID = @FilesetId
                    AND File.BlocksetID = @BlocksetId
                    AND NOT File.Path IN (
                        SELECT Path
                        FROM File
                        INNER JOIN FilesetEntry
                            ON File.ID = FilesetEntry.FileID
                        WHERE FilesetEntry.FilesetID = @ComparedFilesetId
                    )
            ",
                param: new { FilesetId = filesetId, BlocksetId = blocksetId, ComparedFilesetId = comparedFilesetId }
            );
        }

        /// <summary>
        /// Modified file count.
        /// </summary>
        /// <param name="filesetId">Fileset ID to compare to.</param>
        /// <param name="blocksetId">Blockset ID to compare to.</param>
        /// <param name="comparedFilesetId">Fileset ID to compare against.</param>
        public async Task<long> CompareModifiedCountAsync(long filesetId, long blocksetId, long comparedFilesetId)
        {
            // Pairs files by path across the two filesets and counts pairs whose metadata blockset
            // hash differs; content hashes are not compared. A path listed twice in either fileset
            // multiplies its pairs.
            return await _connection.QueryFirstOrDefaultAsync<long>(
                @"
                SELECT COUNT(*)
                FROM (
                    SELECT File.Path
                        , Blockset.Fullhash
                    FROM File, FilesetEntry, Metadataset, Blockset
                    WHERE File.ID = FilesetEntry.FileID
                        AND Metadataset.ID = File.MetadataID
                        AND File.BlocksetID = @BlocksetId
                        AND Metadataset.BlocksetID = Blockset.ID
                        AND FilesetEntry.FilesetID = @FilesetId
                ) A
                , (
                    SELECT File.Path
                        , Blockset.Fullhash
                    FROM File, FilesetEntry, Metadataset, Blockset
                    WHERE File.ID = FilesetEntry.FileID
                        AND Metadataset.ID = File.MetadataID
                        AND File.BlocksetID = @BlocksetId
                        AND Metadataset.BlocksetID = Blockset.ID
                        AND FilesetEntry.FilesetID = @ComparedFilesetId
                ) B
                WHERE A.Path = B.Path
                    AND A.Fullhash != B.Fullhash
            ",
                param: new { FilesetId = filesetId, BlocksetId = blocksetId, ComparedFilesetId = comparedFilesetId }
            );
        }
    }
}
