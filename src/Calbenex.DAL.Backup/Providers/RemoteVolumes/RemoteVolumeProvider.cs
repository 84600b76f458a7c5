/*
 * Reads and writes Remotevolume rows on a shared IDbConnection through Dapper. Every query that
 * returns RemoteVolume selects the same fixed column list, so OperationID and VerificationCount
 * stay at their default values on the returned objects. Writes aimed at one named row check the
 * affected row count and throw when it is not exactly one. DeleteRemoteVolume uses
 * GetFirstWithNameAsync from this class to turn volume names into IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using Calbenex.DAL.Backup.DTO;
using Calbenex.DAL.Backup.Entities;
using static Duplicati.Library.Utility.Utility;

namespace Calbenex.DAL.Backup.Providers.RemoteVolumes
{
    //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1330
    internal class RemoteVolumeProvider
    {
        /// <summary>
        /// Shared with callers and never opened, closed or disposed here; Unlink needs it already
        /// open because it calls BeginTransaction on it.
        /// </summary>
        private readonly IDbConnection _connection;
        /// <summary>
        /// Name is quoted as an identifier; OperationID and VerificationCount are left out, so
        /// Dapper leaves those properties at 0.
        /// </summary>
        private const string BASE_SELECT_QUERY = "SELECT ID, \"Name\", Type, Size, Hash, State, DeleteGraceTime FROM Remotevolume";

        public RemoteVolumeProvider(IDbConnection connection)
        {
            this._connection = connection;
        }

        /// <summary>
        /// Returns every row, with no filter and no defined order.
        /// </summary>
        public async Task<IEnumerable<RemoteVolume>> GetAsync() =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1379
            await this._connection
                .QueryAsync<RemoteVolume>(BASE_SELECT_QUERY);

        /// <summary>
        /// Matches type and state exactly; the column list is repeated here rather than taken from
        /// BASE_SELECT_QUERY, so a column change has to be made in both places.
        /// </summary>
        public async Task<IEnumerable<RemoteVolume>> GetAsync(string type, string state) =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1547
            await this._connection
                .QueryAsync<RemoteVolume>("SELECT ID, \"Name\", Type, Size, Hash, State, DeleteGraceTime FROM Remotevolume WHERE Type = @Type AND State = @State", new { Type = type, State = state });

        /// <summary>
        /// Returns null when no row has the name; when several do, whichever row comes first
        /// without an ORDER BY.
        /// </summary>
        public async Task<long?> GetIdAsync(string name) =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1472
            await this._connection
                .QueryFirstOrDefaultAsync<long?>("SELECT ID FROM Remotevolume WHERE \"Name\" = @Name", new { Name = name });

        /// <summary>
        /// Unlike GetIdAsync, this throws when no row matches, because QueryFirstAsync requires at
        /// least one row; DeleteRemoteVolume relies on that to stop on an unknown name.
        /// </summary>
        public async Task<RemoteVolume> GetFirstWithNameAsync(string name) =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1466
            await this._connection
                .QueryFirstAsync<RemoteVolume>("SELECT ID, \"Name\", Type, Size, Hash, State, DeleteGraceTime FROM Remotevolume WHERE \"Name\" = @Name", new { Name = name });

        /// <summary>
        /// Joins through Fileset.VolumeID to return the volume that stores the given fileset; the
        /// result is empty when the fileset ID is unknown.
        /// </summary>
        public async Task<IEnumerable<RemoteVolume>> GetForFileset(long filesetID) =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1487
            await this._connection
                .QueryAsync<RemoteVolume>(@"
                    SELECT RemoteVolume.ID, Name, Type, Size, Hash, State, DeleteGraceTime
                    FROM RemoteVolume, Fileset
                    WHERE Fileset.VolumeID = RemoteVolume.ID
                    AND Fileset.ID = @ID
                ", new { ID = filesetID });

        /// <summary>
        /// Lists the names of Blocks volumes in Uploaded or Verified state that no IndexBlockLink
        /// row names as its BlockVolumeID.
        /// </summary>
        public async Task<IEnumerable<string>> GetMissingIndexFilesAsync() =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1388
            await this._connection
                    .QueryAsync<string>(
                    @"
                SELECT Name
                FROM RemoteVolume
                WHERE Type = @BlocksType 
                AND NOT ID IN (SELECT BlockVolumeID FROM IndexBlockLink) 
                AND State IN (@UploadedState, @VerifiedState)",
                new { BlocksType = "Blocks", UploadedState = "Uploaded", VerifiedState = "Verified" }
                );

        /// <summary>
        /// Uses the same join as GetForFileset but maps to RemoteVolumeEntryDTO and returns null
        /// when nothing matches.
        /// </summary>
        public async Task<RemoteVolumeEntryDTO> GetEntry(long filesetId) =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1507
            await this._connection
                        .QueryFirstOrDefaultAsync<RemoteVolumeEntryDTO>(
                        @"
                SELECT RemoteVolume.ID
                    , Name
                    , Type
                    , Size
                    , Hash
                    , State
                    , DeleteGraceTime
                FROM RemoteVolume, Fileset
                WHERE Fileset.VolumeID = RemoteVolume.ID
                    AND Fileset.ID = @FilesetId
            ",
                        new { FilesetId = filesetId }
                        );

        /// <summary>
        /// Returns Blocks volumes in Uploaded or Verified state that have no IndexBlockLink row on
        /// their block side.
        /// </summary>
        public async Task<IEnumerable<string>> GetMissingIndexAsync() =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1578
            await this._connection
                    .QueryAsync<string>(@"
                SELECT Name
                FROM RemoteVolume
                WHERE Type = @BlockType
                    AND NOT ID IN (
                        SELECT BlockVolumeID FROM IndexBlockLink
                    )
                    AND State IN (@UploadedState, @VerifiedState)
            ",
                    new { BlockType = "Blocks", UploadedState = "Uploaded", VerifiedState = "Verified" }
                    );

        /// <summary>
        /// Finds names that have a Deleted or Deleting row and also a row in some other state,
        /// returning the latter; for example, rows (x, Deleted) and (x, Uploaded) yield (x,
        /// Uploaded).
        /// </summary>
        public async Task<IEnumerable<DuplicatedRemoteVolume>> GetDuplicateAsync() =>
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1549
            await this._connection
            .QueryAsync<DuplicatedRemoteVolume>(
                    @"
                SELECT DISTINCT Name, State
                FROM Remotevolume
                WHERE Name IN (
                    SELECT Name FROM Remotevolume WHERE State IN (@Deleted, @Deleting)
                ) 
                AND NOT State IN (@Deleted, @Deleting)",
                    new { Deleted = "Deleted", Deleting = "Deleting" }
            );

        /// <summary>
        /// Result row for GetDuplicateAsync; Dapper maps the Name and State columns onto it.
        /// </summary>
        public class DuplicatedRemoteVolume
        {
            public string Name { get; set; }

            public string State { get; set; }
        }

        /// <summary>
        /// Inserts one row without ID or Hash; UpdateAsync is the method in this class that writes
        /// Hash.
        /// </summary>
        public async Task<long> CreateAsync(RemoteVolume remoteVolume)
        {
            //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1339
            await this._connection
                .ExecuteAsync(@"
                INSERT INTO Remotevolume
                (OperationID, Name, Type, State, Size, VerificationCount, DeleteGraceTime)
                VALUES (@OperationID, @Name, @Type, @State, @Size, @VerificationCount, @DeleteGraceTime)
            ", new
                {
                    remoteVolume.OperationID,
                    remoteVolume.Name,
                    remoteVolume.Type,
                    remoteVolume.State,
                    remoteVolume.Size,
                    remoteVolume.VerificationCount,
                    remoteVolume.DeleteGraceTime
                });

            // last_insert_rowid() is tracked per connection, so it must run on the same connection
            // right after the insert, with no other insert in between.
            return
                //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L127
                await this._connection
                .QueryFirstAsync<int>("SELECT last_insert_rowid()");
        }

        //https://github.com/duplicati/duplicati/blob/d9f5a278f4cf23ab58ff2d094de7fd6f688fcfdd/Duplicati/Library/Main/Database/LocalDatabase.cs#L1422
        public async Task UpdateAsync(RemoteVolume remoteVolume)
        {
            // Matches by Name and overwrites OperationID, State, Hash and Size; the update is
            // already applied when the count is checked, so a throw for zero rows (unknown name)
            // or two or more (repeated name) does not undo it.
            int rowsAffected =
                    await this._connection
                        .ExecuteAsync("UPDATE Remotevolume SET OperationID = @OperationID, State = @State, Hash = @Hash, Size = @Size WHERE Name = @Name",
                    new
                    {
                        remoteVolume.OperationID,
                        remoteVolume.State,
                        remoteVolume.Hash,
                        remoteVolume.Size,
                        remoteVolume.Name
                    });

            if (rowsAffected != 1)
            {
                throw new Exception($"Unexpected number of remote volumes detected: {rowsAffected}!");
            }

            // The grace time is written only when positive, so passing 0 leaves the stored value
            // as it was.
            if (remoteVolume.DeleteGraceTime > 0)
            {
                rowsAffected = await this._connection
                        .ExecuteAsync("UPDATE RemoteVolume SET DeleteGraceTime = @DeleteGraceTime WHERE \"Name\" = @Name",
                        new
                        {
                            remoteVolume.DeleteGraceTime,
                            remoteVolume.Name
                        });

                if (rowsAffected != 1)
                {
                    throw new Exception($"Unexpected number of updates when recording remote volume updates: {rowsAffected}!");
                }
            }
        }

        /// <summary>
        /// Marks Files volumes in Uploaded, Verified or Temporary state that no Fileset row
        /// references as Deleting and returns the number of rows changed; Dapper expands the array
        /// into an IN list.
        /// </summary>
        public async Task<long> SetDeletingStateAsync() =>
            //https://github.com/duplicati/duplicati/blob/e6e2c7ee743b5f881ab05be9f648f650803e44de/Duplicati/Library/Main/Database/LocalDatabase.cs#L1340
            await this._connection
                    .ExecuteAsync(@"
                UPDATE RemoteVolume
                SET State = @State
                WHERE Type = @Type
                AND State IN @StatesConcerned
                AND ID NOT IN (SELECT VolumeID FROM Fileset)
            ",
                    new
                    {
                        State = "Deleting",
                        Type = "Files",
                        StatesConcerned = new[] { "Uploaded", "Verified", "Temporary" }
                    });

        /// <summary>
        /// Deletes the row only when both name and state match; the throw comes before Commit, so
        /// disposing the uncommitted transaction rolls the delete back and the table is left as it
        /// was.
        /// </summary>
        public async Task Unlink(string name, string state)
        {
            using (var tran = this._connection.BeginTransaction())
            {
                int rowsAffected =
                    await this._connection
                        .ExecuteAsync(
                            "DELETE FROM RemoteVolume WHERE Name = @Name AND State = @State",
                            new { Name = name, State = state },
                            tran
                        );

                if (rowsAffected != 1)
                {
                    throw new Exception($"Unexpected number of remote volumes deleted: {rowsAffected}, expected {1}");
                }

                tran.Commit();
            }
        }

        //https://github.com/duplicati/duplicati/blob/e6e2c7ee743b5f881ab05be9f648f650803e44de/Duplicati/Library/Main/Database/LocalDatabase.cs#L1390
        public async Task RemoveDeletedOlderThan(DateTime maxDate)
        {
            // Removes Deleted rows whose grace time is earlier than maxDate in epoch seconds, plus
            // Deleted rows whose stored grace time is longer than 12 characters whatever maxDate
            // is; for example, 1234567890123 has 13 characters and is always removed.
            await this._connection
                    .ExecuteAsync(
                    @"
                DELETE FROM Remotevolume
                WHERE State == @State 
                    AND (DeleteGraceTime < @DeleteGraceTime 
                    OR LENGTH(DeleteGraceTime) > 12) ",
                    new
                    {
                        State = "Deleted",
                        DeleteGraceTime = Duplicati.Library.Utility.Utility.NormalizeDateTimeToEpochSeconds(maxDate)
                    });
        }
    }
}
