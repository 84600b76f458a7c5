/*
 * Stores and reads Notification rows with Dapper on the connection passed to the constructor. The
 * read methods add filters to one shared column list, and they leave out archived rows unless
 * retrieveArchived is set. Archiving and marking as seen set flags on a row by ID and do not
 * delete it. AddAsync inserts a row and then asks the same connection for last_insert_rowid(),
 * which it writes back onto the object it was given. For that reason no other insert may run on
 * that connection between those two calls.
 */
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
    public class NotificationProvider : IProvider<Notification>
    {
        /// <summary>
        /// The text has no WHERE clause, so each caller adds its own. The archive column is spelled
        /// IsArchieved here and in every other query in this class.
        /// </summary>
        private static readonly string SELECT_COMMON_QUERY = "SELECT \"ID\", \"Type\", \"Title\", \"Message\", \"Exception\", \"BackupID\", \"Action\", \"Timestamp\", \"LogEntryID\", \"MessageID\", \"MessageLogTag\", \"HasBeenSeen\", \"IsArchieved\" FROM Notification";
        private static readonly string UPDATE_ARCHIVE_QUERY = "UPDATE Notification SET IsArchieved = @IsArchived WHERE ID = @Id";
        private static readonly string UPDATE_SEEN_QUERY = "UPDATE Notification SET HasBeenSeen = @HasBeenSeen WHERE ID = @Id";

        /// <summary>
        /// The connection
        /// </summary>
        private readonly IDbConnection _connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationProvider" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public NotificationProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        public async Task<Notification> GetAsync(long id, bool retrieveArchived = false)
        {
            // The template already puts a space before this fragment, so the filter needs no
            // leading space.
            string queryExtended = retrieveArchived ? "" : "AND IsArchieved = false";

            // QueryFirstAsync throws when no row matches. This also happens when the row exists
            // but is archived and retrieveArchived is false.
            return await _connection.QueryFirstAsync<Notification>(
                    $"{SELECT_COMMON_QUERY} WHERE ID = @Id {queryExtended}",
                    new { Id = id })
                .ConfigureAwait(false);
        }

        public async Task<IEnumerable<Notification>> GetAllAsync(bool retrieveArchived = false)
        {
            // This fragment is appended directly after "FROM Notification", so the leading space
            // is required.
            string queryExtended = retrieveArchived ? "" : " WHERE IsArchieved = false";

            return (await _connection.QueryAsync<Notification>($"{SELECT_COMMON_QUERY}{queryExtended}")
                .ConfigureAwait(false)).ToList();
        }

        public async Task ArchiveAsync(long id)
        {
            // The affected count is discarded, so an unknown ID causes no error.
            await _connection.ExecuteAsync(
                UPDATE_ARCHIVE_QUERY,
                new 
                {
                    Id = id,
                    IsArchived = true,
                })
                .ConfigureAwait(false);
        }

        public async Task MarkAsSeenAsync(long id)
        {
            await _connection.ExecuteAsync(
                UPDATE_SEEN_QUERY,
                new
                {
                    Id = id,
                    HasBeenSeen = true,
                })
                .ConfigureAwait(false);
        }

        public async Task<long> AddAsync(Notification notification)
        {
            // The argument is checked before any SQL runs.
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            // The ID column is left out so the database can generate it. Type is stored as the
            // text of its ToString() name.
            await _connection.ExecuteAsync(
                "INSERT INTO Notification (\"Type\", \"Title\", \"Message\", \"Exception\", \"BackupID\", \"Action\", \"Timestamp\", \"LogEntryID\", \"MessageID\", \"MessageLogTag\", \"HasBeenSeen\", \"IsArchieved\") VALUES (@Type, @Title, @Message, @Exception, @BackupID, @Action, @Timestamp, @LogEntryID, @MessageID, @MessageLogTag, @HasBeenSeen, @IsArchieved)",
                new
                {
                    Type = notification.Type.ToString(),
                    notification.Title,
                    notification.Message,
                    notification.Exception,
                    notification.BackupID,
                    notification.Action,
                    notification.Timestamp,
                    notification.LogEntryID,
                    notification.MessageID,
                    notification.MessageLogTag,
                    notification.HasBeenSeen,
                    notification.IsArchieved
                })
                .ConfigureAwait(false);

            // The generated key is assigned to notification.ID and also returned, so the caller's
            // object carries its new key.
            return notification.ID = await _connection.QuerySingleAsync<int>("SELECT last_insert_rowid()").ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the asynchronous.
        /// </summary>
        /// <param name="id">The notification identifier.</param>
        /// <returns></returns>
        public async Task<int> DeleteAsync(long id)
        {
            // Returns the number of rows deleted, which is 0 for an unknown ID.
            return await _connection.ExecuteAsync(
                "DELETE FROM Notification WHERE ID = @ID",
                new { ID = id })
                .ConfigureAwait(false);
        }
    }
}
