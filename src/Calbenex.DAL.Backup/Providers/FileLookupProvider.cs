/*
 * Queries and inserts FileLookup rows, where a file is keyed by prefix ID, path, content blockset
 * ID and metadata ID. GetIdFor and CreateAsync support find-or-create. The count and size queries
 * join FileLookup to FilesetEntry to restrict to one fileset and drop folder and symlink entries
 * by their marker blockset IDs. The three GetLastModified variants all find the lookup row by
 * prefix and path, then keep it only if the given fileset has an entry for it, differing in how
 * much blockset data they add.
 */
using Dapper;
using Calbenex.DAL.Backup.DTO;
using Calbenex.DAL.Backup.Entities;
using Calbenex.DAL.Extensions;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for <see cref="FileLookup"/>.
    /// </summary>
    internal class FileLookupProvider
    {
        private readonly IDbConnection _connection;

        public FileLookupProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Got for unique values.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="prefixId">Prefix Id.</param>
        /// <param name="blocksetId">Blockset ID.</param>
        /// <param name="metadataId">Metadata ID.</param>
        public async Task<long?> GetIdFor(string path, long prefixId, long blocksetId, long metadataId)
        {
            // All four values must match; the same path with a different blockset or metadata ID
            // is treated as a different file and yields null.
            return await _connection.QueryFirstOrDefaultAsync<long?>(
                @"
                SELECT ID
                FROM FileLookup
                WHERE PrefixID = @PrefixId
                    AND Path = @Path
                    AND BlocksetID = @BlocksetId
                    AND MetadataID = @MetadataId
            ",
                param: new { Path = path, PrefixId = prefixId, BlocksetId = blocksetId, MetadataId = metadataId }
            );
        }

        public async Task<string> GetHash(long fileId)
        {
            // Returns the full hash of the file's content blockset, or null when the ID is unknown
            // or its blockset row is missing.
            return await _connection.QueryFirstOrDefaultAsync<string>(
                @"
                SELECT Blockset.Fullhash
                FROM Blockset, FileLookup
                WHERE Blockset.ID = FileLookup.BlocksetID
                AND FileLookup.ID = @FileId
            ",
                 param: new { FileId = fileId }
            );
        }

        /// <summary>
        /// Count for fileset.
        /// </summary>
        /// <param name="filesetId">Fileset ID.</param>
        public async Task<long> CountAsync(long filesetId)
        {
            // Each FilesetEntry row counts once, so a file listed twice in the same fileset is
            // counted twice. Folders and symlinks carry their marker blockset IDs and are
            // excluded.
            return await _connection.QueryFirstOrDefaultAsync<long>(
                @"
                SELECT COUNT(*)
                FROM FileLookup
                INNER JOIN FilesetEntry
                    ON FileLookup.ID = FilesetEntry.FileID
                WHERE FilesetEntry.FilesetID = @FilesetId
                    AND FileLookup.BlocksetID NOT IN (@Folder_Blockset_Id, @Symlink_blockset_Id)
            ",
                param: new
                {
                    FilesetId = filesetId,
                    Folder_Blockset_Id = Blockset.FOLDER_BLOCKSET_ID,
                    Symlink_blockset_Id = Blockset.SYMLINK_BLOCKSET_ID
                }
            );
        }

        /// <summary>
        /// Get orphan count.
        /// </summary>
        public async Task<long> CountOrphanAsync()
        {
            // A lookup row is orphaned when no FilesetEntry in any fileset refers to it, for
            // example after its filesets were removed.
            return await _connection.QueryFirstOrDefaultAsync<long>(
                @"
                SELECT COUNT(*)
                FROM FileLookup
                WHERE ID NOT IN (
                    SELECT DISTINCT FileID
                    FROM FilesetEntry
                )
            "
            );
        }

        /// <summary>
        /// Size for fileset.
        /// </summary>
        /// <param name="filesetId">Fileset ID.</param>
        public async Task<long> SizeAsync(long filesetId)
        {
            // SUM over no rows gives NULL, which is read as a null long and returned as 0; folders
            // and symlinks are left out by the same marker IDs.
            return await _connection.QueryFirstOrDefaultAsync<long?>(
                @"
                SELECT SUM(Blockset.Length)
                FROM FileLookup, FilesetEntry, Blockset
                WHERE FileLookup.ID = FilesetEntry.FileID
                    AND FileLookup.BlocksetID = Blockset.ID
                    AND FilesetEntry.FilesetID = @FilesetId
                    AND FileLookup.BlocksetID NOT IN (@Folder_Blockset_Id, @Symlink_blockset_Id)
            ",
                param: new
                {
                    FilesetId = filesetId,
                    Folder_Blockset_Id = Blockset.FOLDER_BLOCKSET_ID,
                    Symlink_blockset_Id = Blockset.SYMLINK_BLOCKSET_ID
                }
            ) ?? 0;
        }

        /// <summary>
        /// Create a file lookup.
        /// </summary>
        /// <param name="fileLookup">File lookup to add.</param>
        /// <returns>ID of created entity.</returns>
        public async Task<long> CreateAsync(FileLookup fileLookup)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO FileLookup 
                (PrefixID, Path, BlocksetID, MetadataID) 
                VALUES (@PrefixID, @Path, @BlocksetID, @MetadataID) ; 
            ",
                param: fileLookup
            );

            // The ID comes from GetLastInsertedRowId on this connection and must be read before
            // any other insert on it.
            return await _connection.GetLastInsertedRowId();
        }

        public async Task<FileLastModifiedWithMetaDTO> GetLastModifiedWithMeta(
            long prefixId,
            string path,
            long filesetId
        )
        {
            // Lastmodified comes from the fileset entry, not the lookup row. Length comes from the
            // content blockset D, and Metahash and Metasize come from blockset E, reached through
            // Metadataset F. If the file is not in the fileset, or any blockset or metadataset row
            // is missing, the result is null. LIMIT 1 keeps one row when several lookups share the
            // prefix and path.
            return await _connection.QueryFirstOrDefaultAsync<FileLastModifiedWithMetaDTO>(
                @"
                SELECT C.ID
                    , C.Lastmodified
                    , D.Length
                    , E.FullHash as Metahash
                    , E.Length AS Metasize
                FROM (
                    SELECT A.ID
                        , B.LastModified
                        , A.BlocksetID
                        , A.MetadataID
                      FROM (
                        SELECT ID
                            , BlocksetID
                            , MetadataID 
                        FROM FileLookup 
                        WHERE PrefixID = @PrefixID
                            AND Path = @Path
                    ) A
                    CROSS JOIN FilesetEntry B
                    WHERE A.ID = B.FileID 
                        AND B.FilesetID = @FilesetId
                ) AS C, Blockset AS D, Blockset AS E, Metadataset F 
                WHERE C.BlocksetID == D.ID AND C.MetadataID == F.ID AND F.BlocksetID = E.ID
                LIMIT 1
            ",
                param: new { PrefixID = prefixId, Path = path, FilesetId = filesetId }
            );
        }

        public async Task<FileLastModifiedDTO> GetLastModifiedWithLength(long prefixId, string path, long filesetId)
        {
            // This is the same lookup without the metadata joins; if several rows match,
            // QueryFirstOrDefault keeps only the first.
            return await _connection.QueryFirstOrDefaultAsync<FileLastModifiedDTO>(
                @"
                SELECT C.ID
                    , C.Lastmodified
                    , D.Length 
                FROM (
                    SELECT A.ID
                        , B.Lastmodified
                        , A.BlocksetID
                    FROM (
                        SELECT ID
                            , BlocksetID
                        FROM FileLookup
                        WHERE PrefixID = @PrefixID
                            AND Path = @Path
                    ) A
                    CROSS JOIN FilesetEntry B
                    WHERE A.ID = B.FileID
                        AND B.FilesetID = @FilesetId
                ) AS C, Blockset AS D
                WHERE C.BlocksetID == D.ID
            ",
                param: new { PrefixID = prefixId, Path = path, FilesetId = filesetId }
            );
        }

        public async Task<FileLastModifiedDTO> GetLastModified(long prefixId, string path, long filesetId)
        {
            // There is no blockset join, so a file is found even without a matching Blockset row.
            // Length is selected as NULL so the DTO's Length is left unset.
            return await _connection.QueryFirstOrDefaultAsync<FileLastModifiedDTO>(
                @"
                SELECT A.ID
                    , B.LastModified
                    , NULL as Length
                FROM (
                    SELECT ID 
                    FROM FileLookup
                    WHERE PrefixID = @PrefixID
                        AND Path = @Path
                ) A 
                CROSS JOIN FilesetEntry B
                WHERE A.ID = B.FileID
                    AND B.FilesetID = @FilesetId
            ",
                param: new { PrefixID = prefixId, Path = path, FilesetId = filesetId }
            );
        }
    }
}
