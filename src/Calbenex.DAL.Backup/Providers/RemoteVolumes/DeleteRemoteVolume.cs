/*
 * Removes remote volumes from the local database together with the records that depend on them.
 * RemoveAsync first collects the affected IDs into three connection-scoped temporary tables:
 * volume IDs, then the blockset IDs touching those volumes, then metadata and fileset pairs
 * touching those blocksets, each fill reading tables that later steps delete from. It then deletes
 * file list entries, file records, metadata, blocksets, block lists, index links, blocks, journal
 * data and filesets in a fixed order, empties and drops the temporary tables, and finally deletes
 * the Remotevolume rows. Every step runs on the one shared IDbConnection, and the class opens no
 * transaction of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using static Duplicati.Library.Utility.Utility;

namespace Calbenex.DAL.Backup.Providers.RemoteVolumes
{
    /// <summary>
    /// Holds a caller-supplied connection and the provider that resolves volume names to IDs;
    /// neither is opened, closed or disposed here.
    /// </summary>
    internal class DeleteRemoteVolume
    {
        private readonly IDbConnection _connection;
        private readonly RemoteVolumeProvider _remoteVolumeProvider;

        public DeleteRemoteVolume(RemoteVolumeProvider remoteVolumeProvider, IDbConnection connection)
        {
            this._connection = connection;
            this._remoteVolumeProvider = remoteVolumeProvider;
        }

        /// <summary>
        /// remoteVolumeNames is enumerated twice, once to fill the ID table and once for the final
        /// row deletes, so it should yield the same names both times. A failure partway leaves the
        /// earlier deletes applied and the temporary tables in place.
        /// </summary>
        public async Task RemoveAsync(IEnumerable<string> remoteVolumeNames)
        {
            //https://github.com/duplicati/duplicati/blob/35a2e1e622f34e27c79b56258fc71f856b009efd/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L112

            string tmp_volumeIdsTable = await this.FillTempVolumeToDeleteTable(remoteVolumeNames);
            // All three fills must finish before any delete, because their queries read Block,
            // BlocksetEntry, BlocklistHash, Metadataset, FileLookup and FilesetEntry, which the
            // later steps empty.
            string tmp_blocksetIdsTable = await this.FillTempBlocksetToDeleteTable(tmp_volumeIdsTable);
            string tmp_metadataFilesetTable = await this.FillTempMetadataToDeleteTable(tmp_blocksetIdsTable);
            // Fileset entries go first because two of their passes find files through FileLookup,
            // which DeleteFileLookup removes next.
            await this.DeleteFilesetEntries(tmp_volumeIdsTable, tmp_blocksetIdsTable, tmp_metadataFilesetTable);
            await this.DeleteFileLookup(tmp_blocksetIdsTable, tmp_metadataFilesetTable);
            await this.DeleteMetadataset(tmp_blocksetIdsTable);
            // The three blockset-side deletes read only the temporary table, so their order among
            // themselves does not matter.
            await this.DeleteBlockset(tmp_blocksetIdsTable);
            await this.DeleteBlocksetEntries(tmp_blocksetIdsTable);
            await this.DeleteBlocklistHashes(tmp_blocksetIdsTable);
            await this.DeleteIndexBlockLink(tmp_volumeIdsTable);
            await this.DeleteBlock(tmp_volumeIdsTable);
            // Journal data is found through Fileset.VolumeID, so it must be removed before
            // DeleteFileset deletes those fileset rows.
            await this.DeleteChangeJournalData(tmp_volumeIdsTable);
            // Runs last among the data deletes because its second statement keeps a fileset only
            // if FilesetEntry still lists it, which depends on the earlier passes.
            await this.DeleteFileset(tmp_volumeIdsTable, tmp_metadataFilesetTable);

            // The temporary tables are no longer needed once every dependent row is gone.
            await this.CleanTempTables(tmp_volumeIdsTable, tmp_blocksetIdsTable, tmp_metadataFilesetTable);

            // Deletes each volume row by name unless it is already in the Deleted state with a
            // grace time not yet passed. For example, a Deleted row whose DeleteGraceTime is an
            // hour ahead of now is kept, while an Uploaded row is removed whatever its grace time.
            foreach (string remoteVolumeName in remoteVolumeNames)
            {
                await this._connection
                    .ExecuteAsync(
                        @"DELETE FROM Remotevolume WHERE Name = @Name AND (DeleteGraceTime < @DeleteTime OR State != @State)",
                        new
                        {
                            Name = remoteVolumeName,
                            DeleteTime = NormalizeDateTimeToEpochSeconds(DateTime.UtcNow),
                            State = "Deleted"
                        }
                    );
            }
        }

        /// <summary>
        /// Resolves each name to its row ID and collects the IDs. GetFirstWithNameAsync uses
        /// QueryFirstAsync, so a name with no Remotevolume row throws and aborts RemoveAsync after
        /// this table is created but before any delete runs.
        /// </summary>
        private async Task<string> FillTempVolumeToDeleteTable(IEnumerable<string> remoteVolumeNames)
        {
            //https://github.com/duplicati/duplicati/blob/35a2e1e622f34e27c79b56258fc71f856b009efd/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L115
            string tmpTableName = ByteArrayAsHexString(Guid.NewGuid().ToByteArray());
            // A new GUID passed through ByteArrayAsHexString forms the suffix, so each call gets
            // its own table name on the shared connection.
            string tmp_volumeIdsTable = $"DeleteVolumeIds_{tmpTableName}";

            // TEMP tables exist only on this connection, so every later statement that reads this
            // table must use the same connection.
            await this._connection
                    .ExecuteAsync($"CREATE TEMP TABLE {tmp_volumeIdsTable} (ID INTERGER PRIMARY KEY)");

            foreach (string remoteVolumeName in remoteVolumeNames)
            {
                var remoteVolume = await this._remoteVolumeProvider.GetFirstWithNameAsync(remoteVolumeName);

                // INSERT OR IGNORE on the primary key collapses a name passed twice into one ID.
                await this._connection
                    .ExecuteAsync($@"INSERT OR IGNORE INTO {tmp_volumeIdsTable} (ID) VALUES (@ID)", new { ID = remoteVolume.ID });
            }

            return tmp_volumeIdsTable;
        }

        /// <summary>
        /// Collects blocksets touched by the volumes in two ways: those with an entry pointing at a
        /// block stored in them, and those with a block-list hash equal to the hash of such a
        /// block. For example, if volume 7 holds block 42 with hash H, a blockset listing block 42
        /// and a blockset with a BlocklistHash row H are both collected.
        /// </summary>
        private async Task<string> FillTempBlocksetToDeleteTable(string tmp_volumeIdsTable)
        {
            string tmpTableName = ByteArrayAsHexString(Guid.NewGuid().ToByteArray());
            string tmp_blocksetIdsTable = $"DeleteBlocketIds_{tmpTableName}";

            // UNION ALL can return an ID from both halves; the INSERT OR IGNORE into the
            // primary-keyed table keeps one copy.
            string blocksetIdsSubQuery =
                        $@"
                SELECT DISTINCT BlocksetEntry.BlocksetID FROM BlocksetEntry, Block
                WHERE BlocksetEntry.BlockID = Block.ID AND Block.VolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})

                UNION ALL

                SELECT DISTINCT BlocksetID FROM BlocklistHash
                WHERE Hash IN (SELECT Hash FROM Block WHERE VolumeID IN (SELECT ID FROM {tmp_volumeIdsTable}))
            ";

            await this._connection
                    .ExecuteAsync($@"CREATE TEMP TABLE {tmp_blocksetIdsTable} (ID INTERGER PRIMARY KEY)");

            await this._connection
                    .ExecuteAsync($@"INSERT OR IGNORE INTO {tmp_blocksetIdsTable} (ID) {blocksetIdsSubQuery}");

            return tmp_blocksetIdsTable;
        }

        /// <summary>
        /// Pairs each affected metadata ID with a fileset that lists a file using it. Metadata
        /// counts as affected when its own blockset was collected or when some file with that
        /// metadata has a collected data blockset. The inner joins mean metadata not reachable
        /// through FileLookup and FilesetEntry yields no pair.
        /// </summary>
        private async Task<string> FillTempMetadataToDeleteTable(string tmp_blocksetIdsTable)
        {
            string tmpTableName = ByteArrayAsHexString(Guid.NewGuid().ToByteArray());
            string tmp_metadataFilesetTable = $"DeleteMetadataFilesetIds_{tmpTableName}";

            string metadataFilesetQuery =
                    $@"
                SELECT Metadataset.ID, FilesetEntry.FilesetID
                FROM Metadataset
                INNER JOIN FileLookup ON FileLookup.MetadataID = Metadataset.ID
                INNER JOIN FilesetEntry ON FilesetEntry.FileID = FileLookup.ID
                WHERE Metadataset.BlocksetID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable})
                OR Metadataset.ID IN (SELECT MetadataID FROM FileLookup WHERE BlocksetID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable}))
            ";

            // MetadataID is the primary key and the insert ignores conflicts, so metadata used by
            // files in several filesets keeps only one fileset ID and the later pairs are dropped.
            await this._connection
                .ExecuteAsync($@"CREATE TEMP TABLE {tmp_metadataFilesetTable} (MetadataID INTEGER PRIMARY KEY, FilesetID INTEGER)");

            await this._connection
                .ExecuteAsync($@"INSERT OR IGNORE INTO {tmp_metadataFilesetTable} (MetadataID, FilesetID) {metadataFilesetQuery}");

            return tmp_metadataFilesetTable;
        }

        /// <summary>
        /// Removes file list entries in three passes, each aimed at a different way an entry can
        /// depend on the deleted volumes.
        /// </summary>
        private async Task DeleteFilesetEntries(string tmp_volumeIdsTable, string tmp_blocksetIdsTable, string tmp_metadataFilesetTable)
        {
            // First pass: within the recorded filesets, drops entries whose file uses affected
            // metadata.
            await this._connection
                    .ExecuteAsync(
                    $@"
                DELETE FROM FilesetEntry
                WHERE FilesetEntry.FilesetID IN (SELECT DISTINCT FilesetID FROM {tmp_metadataFilesetTable})
                AND FilesetEntry.FileID IN (
	                SELECT FilesetEntry.FileID
	                FROM FilesetEntry
	                INNER JOIN FileLookup ON FileLookup.ID = FilesetEntry.FileID
	                WHERE FileLookup.MetadataID IN (SELECT MetadataID FROM {tmp_metadataFilesetTable})
                )");

            // Second pass: in any fileset, drops entries whose file has a collected data blockset.
            await this._connection
                   .ExecuteAsync(
                   $@"
                DELETE FROM FilesetEntry
                WHERE FilesetEntry.FileID IN (
                    SELECT ID FROM FileLookup
                    WHERE FileLookup.BlocksetID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable})
                )");

            // Third pass: drops every entry of the filesets whose own Fileset row points at one of
            // the deleted volumes.
            await this._connection
            .ExecuteAsync(
            $@"
                DELETE FROM FilesetEntry
                WHERE FilesetID IN (
                    SELECT ID FROM Fileset
                    WHERE VolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})
                )
            ");
        }

        /// <summary>
        /// Deletes file records whose metadata is affected or whose data blockset was collected,
        /// mirroring the first two passes of DeleteFilesetEntries.
        /// </summary>
        private async Task DeleteFileLookup(string tmp_blocksetIdsTable, string tmp_metadataFilesetTable)
        {
            await this._connection
                                .ExecuteAsync(
                                $@"DELETE FROM FileLookup WHERE FileLookup.MetadataID IN (SELECT MetadataID FROM {tmp_metadataFilesetTable})");

            await this._connection
            .ExecuteAsync($@"DELETE FROM FileLookup WHERE BlocksetID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable})");
        }

        /// <summary>
        /// Only metadata whose own blockset was collected is removed here; metadata reached solely
        /// through a file's data blockset stays in Metadataset.
        /// </summary>
        private async Task DeleteMetadataset(string tmp_blocksetIdsTable) =>
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L186
            await this._connection.
            ExecuteAsync($@"DELETE FROM Metadataset WHERE BlocksetID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable})");

        private async Task DeleteBlockset(string tmp_blocksetIdsTable) =>
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L187
            await this._connection
                .ExecuteAsync(
                    $@"DELETE FROM Blockset WHERE ID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable})"
                );

        /// <summary>
        /// Removes the ordered block lists of the collected blocksets; the Block rows themselves go
        /// later in DeleteBlock.
        /// </summary>
        private async Task DeleteBlocksetEntries(string tmp_blocksetIdsTable) =>
        //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L188
         await this._connection
             .ExecuteAsync(
                 $@"DELETE FROM BlocksetEntry WHERE BlocksetID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable})"
             );

        /// <summary>
        /// Removes the block-list hashes of the collected blocksets, including those that matched a
        /// hash of a block stored in the deleted volumes.
        /// </summary>
        private async Task DeleteBlocklistHashes(string tmp_blocksetIdsTable) =>
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L189
            await this._connection
                .ExecuteAsync(
                $@"DELETE FROM BlocklistHash WHERE BlocklistHash.BlocksetID IN (SELECT DISTINCT ID FROM {tmp_blocksetIdsTable})");

        /// <summary>
        /// A link is removed when a deleted volume is on either side, as index volume or as block
        /// volume.
        /// </summary>
        private async Task DeleteIndexBlockLink(string tmp_volumeIdsTable) =>
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L190
            await this._connection
                .ExecuteAsync(
                    $@"
                DELETE FROM IndexBlockLink
                WHERE BlockVolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})
                OR IndexVolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})
            "
                );

        /// <summary>
        /// Removes both the live blocks and the DeletedBlock rows recorded for the volumes; it must
        /// run after the blockset fill, which found blocksets through Block.
        /// </summary>
        private async Task DeleteBlock(string tmp_volumeIdsTable)
        {
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L191
            await this._connection
                .ExecuteAsync(
                    $@"DELETE FROM Block WHERE VolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})"
                );

            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L192
            await this._connection
                    .ExecuteAsync(
                        $@"DELETE FROM DeletedBlock WHERE VolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})"
                    );
        }

        /// <summary>
        /// Clears journal data of filesets stored in the deleted volumes, matched through
        /// Fileset.VolumeID.
        /// </summary>
        private async Task DeleteChangeJournalData(string tmp_volumeIdsTable) =>
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L193
        await this._connection
            .ExecuteAsync(
                $@"
                DELETE FROM ChangeJournalData
                WHERE FilesetID IN (
                    SELECT ID
                    FROM Fileset
                    WHERE VolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})
                )
            "
            );

        /// <summary>
        /// First removes filesets stored in the deleted volumes, then filesets from the metadata
        /// pairs that no longer have any FilesetEntry row. For example, if the earlier passes
        /// removed every entry of fileset 5 it is deleted here, but if one entry remains it is
        /// kept.
        /// </summary>
        private async Task DeleteFileset(string tmp_volumeIdsTable, string tmp_metadataFilesetTable)
        {
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L194
            await this._connection
                .ExecuteAsync(
                    $@"DELETE FROM Fileset WHERE VolumeID IN (SELECT ID FROM {tmp_volumeIdsTable})"
                );

            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L195
            await this._connection
                .ExecuteAsync(
                    $@"
                DELETE FROM Fileset 
                WHERE Fileset.ID IN (SELECT DISTINCT FilesetID FROM {tmp_metadataFilesetTable})
                AND Fileset.ID NOT IN (SELECT DISTINCT FilesetID FROM FilesetEntry)
            "
                );
        }

        /// <summary>
        /// Empties each temporary table and then drops it; the empty-table deletes sit outside the
        /// try, so a failure there still propagates to RemoveAsync.
        /// </summary>
        private async Task CleanTempTables(string tmp_volumeIdsTable, string tmp_blocksetIdsTable, string tmp_metadataFilesetTable)
        {
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L197
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L198
            await this._connection
                                .ExecuteAsync($@"DELETE FROM {tmp_volumeIdsTable}");
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L202
            await this._connection
                .ExecuteAsync($@"DELETE FROM {tmp_blocksetIdsTable}");
            //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L206
            await this._connection
                .ExecuteAsync($@"DELETE FROM {tmp_metadataFilesetTable}");

            // Drop errors are swallowed so a failed drop does not fail RemoveAsync after the data
            // deletes have succeeded; a TEMP table that stays behind ends with its connection.
            try
            {
                //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L230
                await this._connection
                .ExecuteAsync($@"DROP TABLE IF EXISTS {tmp_volumeIdsTable}");
                //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L233
                await this._connection
                .ExecuteAsync($@"DROP TABLE IF EXISTS {tmp_blocksetIdsTable}");
                //https://github.com/duplicati/duplicati/blob/9e62c9330037025e5adb79504b92bda561a709c8/Duplicati/Library/Main/Operation/PurgeFilesHandler.cs#L236
                await this._connection
                .ExecuteAsync($@"DROP TABLE IF EXISTS {tmp_metadataFilesetTable}");
            }
            catch
            { }
        }
    }
}
