/*
 * Reads and writes blocksets, which are sets of blocks identified by a full hash and a length,
 * together with their per-index block entries and blocklist hashes, over a single shared
 * connection. A caller typically looks up an existing blockset with GetIdFromHash, creates one
 * with CreateAsync when that returns null, and then uses the returned ID as BlocksetID for
 * CreateEntry and CreateListHash. GetHashAndSize instead walks from a file to its metadata
 * blockset.
 */
using Dapper;
using Calbenex.DAL.Backup.DTO;
using Calbenex.DAL.Backup.Entities;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for <see cref="Blockset"/>.
    /// </summary>
    internal class BlocksetProvider
    {
        private readonly IDbConnection _connection;

        public BlocksetProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Get ID of Blockset by hash and length.
        /// </summary>
        /// <param name="hash">Hash.</param>
        /// <param name="length">Length.</param>
        /// <returns></returns>
        public async Task<long?> GetIdFromHash(string hash, long length)
        {
            // Both length and full hash must match; when no row matches, the nullable result is
            // null rather than 0.
            return await _connection.QueryFirstOrDefaultAsync<long?>(
                @"
                SELECT ID
                FROM Blockset
                WHERE Length = @Length
                    AND FullHash = @Hash
            ",
                param: new { Hash = hash, Length = length }
            );
        }

        /// <summary>
        /// Create a <see cref="Blockset"/>.
        /// </summary>
        /// <param name="blockset">Blockset to create.</param>
        /// <returns>ID.</returns>
        public async Task<long> CreateAsync(Blockset blockset)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO Blockset (Length, FullHash) 
                VALUES (@Length, @FullHash);
            ",
                param: blockset
            );

            // last_insert_rowid() is the SQLite per-connection value, so it must be read on this
            // same connection directly after the INSERT; another insert in between would return
            // that row's ID instead.
            return await _connection.QueryFirstAsync<long>(@"SELECT last_insert_rowid();");
        }

        /// <summary>
        /// Index is quoted because it is an SQL keyword; the BlocksetID must already exist, so run
        /// this after CreateAsync.
        /// </summary>
        public async Task CreateListHash(BlocklistHash blocklistHash)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO BlocklistHash (BlocksetID, ""Index"", Hash)
                VALUES (@BlocksetID, @Index, @Hash) 
            ",
                param: blocklistHash
            );
        }

        public async Task CreateEntry(BlocksetEntry blocksetEntry)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO BlocksetEntry (BlocksetID, ""Index"", BlockID)
                VALUES (@BlocksetID, @Index, @BlockID) 
            ",
                param: blocksetEntry
            );
        }

        /// <summary>
        /// Get hash and size for file.
        /// </summary>
        /// <param name="fileId">File id.</param>
        public async Task<HashSizeDTO> GetHashAndSize(long fileId)
        {
            // The join goes File, then MetadataID, then Metadataset, then its BlocksetID, so the
            // length and hash returned describe the file's metadata blockset, not its content;
            // null when the file has no such chain.
            return await _connection.QueryFirstOrDefaultAsync<HashSizeDTO>(
                @"
                SELECT Blockset.Length
                    , Blockset.FullHash as Hash
                FROM Blockset, Metadataset, File
                WHERE File.ID = @FileId
                    AND Blockset.ID = Metadataset.BlocksetID
                    AND Metadataset.ID = File.MetadataID
            ",
                param: new { FileId = fileId }
            );
        }
    }
}
