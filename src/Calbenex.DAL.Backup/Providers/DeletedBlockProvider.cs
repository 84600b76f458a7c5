/*
 * Moves blocks that nothing references any more from Block into DeletedBlock. The copy runs before
 * the delete because deleting first would leave no rows to copy.
 */
using Dapper;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for <see cref="Entities.DeletedBlock"/>.
    /// </summary>
    internal class DeletedBlockProvider
    {
        private readonly IDbConnection _connection;

        public DeletedBlockProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Create deleted block from block.
        /// </summary>
        /// <returns></returns>
        public async Task CreateFromBlockAsync()
        {
            // A block counts as used when a blockset entry points at its ID or when its hash is
            // listed as a blocklist hash; UNION merges both ID sets.
            string usedBlockIdsQuery =
                @"
                SELECT DISTINCT BlockID AS BlockID
                    FROM BlocksetEntry

                    UNION

                    SELECT DISTINCT ID
                    FROM Block, BlocklistHash
                    WHERE Block.Hash = BlocklistHash.Hash
            ";

            await _connection.ExecuteAsync(
                @"
                INSERT INTO DeletedBlock
                (Hash, Size, VolumeID)
                SELECT Hash
                    , Size
                    , VolumeID
                FROM Block
                WHERE ID NOT IN (" + usedBlockIdsQuery + @")
            "
            );

            // This uses the same subquery as the copy, so it removes exactly the rows just
            // recorded as long as nothing changes the tables in between.
            await _connection.ExecuteAsync(
                @"
                DELETE FROM Block
                WHERE ID NOT IN (" + usedBlockIdsQuery + @")
            "
            );
        }
    }
}
