using Dapper;
using Calbenex.DAL.Backup.DTO;
using Calbenex.DAL.Backup.Entities;
using Calbenex.DAL.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for <see cref="Block"/>
    /// </summary>
    internal class BlockProvider
    {
        private readonly IDbConnection _connection;

        /// <summary>
        /// Every query here selects the same four columns in this order, so a column added to Block
        /// has to be added to each query string as well as to this one.
        /// </summary>
        private const string BASE_SELECT_QUERY = @"SELECT ID, Hash, Size, VolumeID FROM Block";

        public BlockProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Get all.
        /// </summary>
        public async Task<IEnumerable<Block>> GetAsync()
        {
            return await _connection.QueryAsync<Block>(BASE_SELECT_QUERY);
        }

        /// <summary>
        /// Get for hash and size.
        /// </summary>
        /// <param name="hash">Hash.</param>
        /// <param name="size">Size.</param>
        /// <returns>Block.</returns>
        public async Task<Block> GetForHash(string hash, long size)
        {
            // Hash and size together identify a block; if several rows share both, the first row
            // the database returns is used, and null comes back when none match.
            return await _connection.QueryFirstOrDefaultAsync<Block>(
                @"SELECT ID, Hash, Size, VolumeID FROM Block WHERE Hash = @Hash AND Size = @Size",
                param: new { Hash = hash, Size = size }
            );
        }

        /// <summary>
        /// Get for volume.
        /// </summary>
        /// <param name="volumeID">Volume ID.</param>
        /// <returns>List of block.</returns>
        public async Task<IEnumerable<Block>> GetForVolumeAsync(long volumeID)
        {
            return await _connection.QueryAsync<Block>(
                @"SELECT ID, Hash, Size, VolumeID FROM Block WHERE VolumeID = @VolumeID",
                param: new { VolumeID = volumeID }
            );
        }

        /// <summary>
        /// Get distinct hash for volume.
        /// </summary>
        /// <param name="volumeID"></param>
        /// <returns></returns>
        public async Task<IEnumerable<string>> GetHashForVolume(long volumeID)
        {
            // Only hashes that also appear in BlocklistHash are returned, so the result holds the
            // blocklist blocks stored in this volume, each once.
            return await _connection.QueryAsync<string>(
                @"
                SELECT DISTINCT Block.Hash
                FROM Block
                WHERE Block.VolumeID = @VolumeID
                    AND Block.Hash IN (
                        SELECT Hash FROM BlocklistHash
                    )
            ",
                param: new { VolumeID = volumeID }
            );
        }

        /// <summary>
        /// Count for volume.
        /// </summary>
        /// <param name="volumeId">Volume ID.</param>
        public async Task<long> CountForVolumeAsync(long volumeId)
        {
            // COUNT(*) always yields one row, so the result is 0 for a volume with no blocks
            // rather than the default value.
            return await _connection.QueryFirstOrDefaultAsync<long>(
                @"
                SELECT COUNT(*)
                FROM Block
                WHERE VolumeID = @VolumeId
            ",
                param: new { VolumeId = volumeId }
            );
        }

        /// <summary>
        /// Insert one.
        /// </summary>
        /// <param name="block">Block.</param>
        public async Task<long> CreateAsync(Block block)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO Block (Hash, Size, VolumeID)
                VALUES (@Hash, @Size, @VolumeID)
            ",
                param: block
            );

            // The ID is read by a second call after the insert, so both calls must run on this
            // same connection with no other insert between them.
            return await _connection.GetLastInsertedRowId();
        }

        /// <summary>
        /// Insert one.
        /// </summary>
        /// <param name="duplicatedBlock"></param>
        public async Task CreateDuplicatedBlock(DuplicateBlock duplicatedBlock)
        {
            await _connection.ExecuteAsync(
                @"
                INSERT INTO DuplicateBlock (BlockID, VolumeID)
                VALUES (@BlockID, @VolumeID)
            ",
                param: duplicatedBlock
            );
        }

        /// <summary>
        /// Update volume ID for hash.
        /// </summary>
        /// <param name="volumeId">Volume ID.</param>
        /// <param name="hash">Hash.</param>
        /// <param name="size">Size.</param>
        /// <returns>Number of updated block.</returns>
        public async Task<int> UpdateVolumeForHash(long volumeId, string hash, long size)
        {
            // Every row with this hash and size is moved, whatever volume it was in before; the
            // count returned can be 0 or more than 1.
            return await _connection.ExecuteAsync(
                @"
                UPDATE Block
                SET VolumeID = @VolumeId
                WHERE Hash = @Hash
                    AND Size = @Size
            ",
                param: new { VolumeId = volumeId, Hash = hash, Size = size }
            );
        }

        /// <summary>
        /// Update volume ID for Hash if came from same volume.
        /// </summary>
        /// <param name="volumeSourceId">Volume source ID.</param>
        /// <param name="volumeTargetId">Volume target ID.</param>
        /// <param name="hash">Hash.</param>
        /// <param name="size">Size.</param>
        /// <returns>Number of updated block.</returns>
        public async Task<int> UpdateVolumeForHash(
            long volumeSourceId,
            long volumeTargetId,
            string hash,
            long size
        )
        {
            // The extra VolumeID condition means a block already moved to another volume is left
            // untouched, and 0 is returned.
            return await _connection.ExecuteAsync(
                @"
                UPDATE Block
                SET VolumeID = @VolumeTargetId
                WHERE Hash = @Hash
                    AND Size = @Size
                    AND VolumeID = @VolumeSourceId
            ",
                param: new
                {
                    VolumeTargetId = volumeTargetId,
                    Hash = hash,
                    Size = size,
                    VolumeSourceId = volumeSourceId
                }
            );
        }

        /// <summary>
        /// Get hash for volume.
        /// </summary>
        /// <param name="volumeID">Volume ID.</param>
        /// <param name="blocksize">The configured size in bytes.</param>
        /// <param name="hashsize">The configured hash size in bytes.</param>
        /// <returns></returns>
        public async Task<IEnumerable<HashList>> GetHashLists(long volumeID, long blocksize, int hashsize)
        {
            // Each blocklist block contains basically blocksize/hashsize = (blocksize/hashsize * hashsize/blocksize) entries
            // New format supports n block hashes (Ex : "\x00\x01" => 2 blocks)

            // Eg: to split the following list (4 hashes) into one block =>
            // BlocklistHash. Index = 0, Hash = 1XpNrxZvZC/mLhF1SDXmX3eh5JQyWUuTtgQf3Snd06Q=
            // BlocklistHash. Index = 1, Hash = ZnOCofUwwa8PofLlqjsfm6Xx0bTjNht/eQLVCNyE9RU=
            // BlocklistHash. Index = 2, Hash = NwBlsZb2klLxPZB9IqXugXV41F1bLk/xzF6BG0DprrE=
            // BlocklistHash. Index = 3, Hash = TKNaNqVhljDVHoRZqRl4AkbBZsvNENw2U94PQn0+C/0=
            // Here is abbreviated SQL query

            // SELECT A.Hash, C.Hash FROM (BlocklistHash A, Block C, BlocksetEntry B)
            // WHERE
            // ... (to get blocklistHash file) ...
            //AND
            // ... (get block list from blockset) ...
            //AND
            //B.BlockID = C.ID
            //ORDER BY  B."Index",  A."Index"

            // will give you following:
            // Hash = 1XpNrxZvZC/mLhF1SDXmX3eh5JQyWUuTtgQf3Snd06Q=, NextHash = ZnOCofUwwa8PofLlqjsfm6Xx0bTjNht/eQLVCNyE9RU=
            // Hash = NwBlsZb2klLxPZB9IqXugXV41F1bLk/xzF6BG0DprrE=, NextHash = TKNaNqVhljDVHoRZqRl4AkbBZsvNENw2U94PQn0+C/0=

            // We do the bset join first, so it shortens the pipeline as earlier as possible allowing sqlite to work efficiently
            // Second pass just do the match between remote blocklisthash and blockset entry's blocklist...

            long itemsPerBlocklistBlock = blocksize / hashsize;

            // Blocklist entry A covers blockset entries A.Index*n up to (A.Index+1)*n, exclusive.
            // Example: blocksize 102400 and hashsize 32 give n = 3200, so blocklist index 2 covers
            // entries 6400 to 9599.
            return await _connection.QueryAsync<HashList>(
                string.Format(
                    @"
                    SELECT A.Hash, C.Hash AS NextHash
                    FROM (
                        SELECT BlocklistHash.BlocksetID, Block.Hash, *
                        FROM BlocklistHash, Block
                        WHERE BlocklistHash.Hash = Block.Hash
                        AND Block.VolumeID = @VolumeID
                    ) A, 
                     BlocksetEntry B,
                     Block C
                    WHERE B.BlocksetID = A.BlocksetID
                      AND B.""Index"" >= (A.""Index"" * {0})
                      AND B.""Index"" <  ((A.""Index"" + 1) * {1})
                      AND C.ID = B.BlockID 
                    ORDER BY A.BlocksetID, B.""Index""
            ",
                    itemsPerBlocklistBlock,
                    itemsPerBlocklistBlock
                ),
                param: new { VolumeID = volumeID }
            );
        }

        /// <summary>
        /// Get block list for volume.
        /// </summary>
        /// <param name="volumeID">Volume ID.</param>
        /// <returns></returns>
        public async Task<IEnumerable<string>> GetBlockListForVolume(long volumeID)
        {
            return await _connection.QueryAsync<string>(
                @"
                SELECT DISTINCT BlocklistHash.Hash
                FROM BlocklistHash, Block
                WHERE Block.Hash = BlocklistHash.Hash
                    AND Block.VolumeID = @VolumeID
            ",
                param: new { VolumeID = volumeID }
            );
        }

        /// <summary>
        /// Check if unique block exist with a size greater than size.
        /// </summary>
        /// <param name="size">block size.</param>
        /// <returns></returns>
        public async Task<bool> ExistBlockLargerThan(long size)
        {
            // LIMIT 1 stops at the first match, since only whether any block exceeds the size
            // matters.
            Block block = await _connection.QueryFirstOrDefaultAsync<Block>(
                @"SELECT ID, Hash, Size, VolumeID FROM Block WHERE Size > @Size LIMIT 1",
                param: new { Size = size }
            );

            return block != null;
        }

        /// <summary>
        /// Hash list.
        /// </summary>
        public class HashList
        {
            /// <summary>
            /// Hash is the blocklist block hash, and NextHash is one block hash listed inside it.
            /// </summary>
            public string Hash { get; set; }
            public string NextHash { get; set; }
        }
    }
}
