/*
 * Reads and deletes ErrorLog rows with Dapper over the connection passed to the constructor. Both
 * GetAsync overloads go through GetErrors, which adds a LIMIT/OFFSET clause to a query sorted
 * newest first. The parameterless overload therefore returns the 10 most recent entries.
 */
using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.Interfaces.Database;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Providers
{
    public class ErrorLogProvider : IProvider<ErrorLog>
    {
        public const int DEFAULT_LIMIT = 10;
        /// <summary>
        /// The ORDER BY clause has to end this text, because GetErrors appends LIMIT and OFFSET
        /// straight after it.
        /// </summary>
        private const string SELECT_COMMON_QUERY = "SELECT BackupID, Message, Exception, Timestamp FROM ErrorLog ORDER BY Timestamp DESC";

        /// <summary>
        /// The connection
        /// </summary>
        private readonly IDbConnection _connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorLogProvider" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public ErrorLogProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<ErrorLog>> GetAsync()
        {
            return await GetErrors(DEFAULT_LIMIT);
        }

        public async Task<IEnumerable<ErrorLog>> GetAsync(int pagesize, int offset)
        {
            return await GetErrors(pagesize, offset);
        }

        /// <summary>
        /// Deletes the asynchronous.
        /// </summary>
        /// <param name="backupId">The backup identifier.</param>
        /// <returns></returns>
        public async Task<int> DeleteAsync(long backupId)
        {
            // Removes every log row for the backup, not a single entry. It returns the number of
            // rows removed, which is 0 when none match.
            return await _connection.ExecuteAsync(
                "DELETE FROM ErrorLog WHERE BackupID=@BackupID", 
                new { BackupID = backupId }).ConfigureAwait(false);
        }

        /// <summary>
        /// Paging is by row count. For example, pagesize 10 and offset 20 returns the 21st to 30th
        /// newest rows. ToList fills the list before it is returned.
        /// </summary>
        private async Task<IEnumerable<ErrorLog>> GetErrors(int pagesize = DEFAULT_LIMIT, int offset = 0)
        {
            return (await _connection.QueryAsync<ErrorLog>(
                SELECT_COMMON_QUERY + 
                $" LIMIT @Pagesize OFFSET @Offset",
                new { Pagesize = pagesize, Offset = offset })
                .ConfigureAwait(false)).ToList();
        }
    }
}
