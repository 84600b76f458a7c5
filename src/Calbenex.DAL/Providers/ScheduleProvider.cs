using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.Interfaces.Database;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// Provides access to the stored backup schedules.
    /// </summary>
    /// <seealso cref="Calbenex.Interfaces.Database.IProvider{Calbenex.DAL.Entities.Schedule}" />
    public class ScheduleProvider : IProvider<Schedule>
    {
        /// <summary>
        /// The connection
        /// </summary>
        private readonly IDbConnection _connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleProvider" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public ScheduleProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Schedule>> GetAsync()
        {
            return await _connection.QueryAsync<Schedule>(
                "SELECT ID, Repeat, Rule, Tags, Time, LastRun FROM Schedule")
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Tags are wrapped in commas so the pattern matches only a whole entry, for example Tags
        /// "ID=1,ID=12" becomes ",ID=1,ID=12," and matches backup 1 via "%ID=1,%" but not backup 2.
        /// </summary>
        public async Task<IEnumerable<Schedule>> GetByBackupStatusAsync(bool isBackupEnabled)
        {
           // EXISTS returns each schedule once, even when several backups with the requested
           // Enabled state are tagged on it.
           return await _connection.QueryAsync<Schedule>(                "SELECT s.ID, s.Repeat, s.Rule, s.Tags, s.Time, s.LastRun FROM Schedule s WHERE EXISTS (SELECT 1 FROM Backup b WHERE b.Enabled = @Enabled AND (',' || s.Tags || ',' LIKE '%ID=' || b.ID || ',%'));", new { Enabled = isBackupEnabled} ) 
           .ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the asynchronous.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <returns></returns>
        public async Task<int> CreateAsync(Schedule schedule)
        {
            // Dapper binds the parameters from the schedule's properties by name.
            await _connection.ExecuteAsync(
                "INSERT INTO Schedule (Repeat, Rule, Tags, Time, LastRun) " +
                "VALUES (@Repeat, @Rule, @Tags, @Time, @LastRun)",
                schedule)
                .ConfigureAwait(false);

            // Must follow the insert on the same connection, as last_insert_rowid reports the last
            // insert made by that connection.
            return await _connection.QuerySingleAsync<int>("SELECT last_insert_rowid()").ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the asynchronous.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        public async Task<int> UpdateAsync(Schedule schedule)
        {
            // Returns the number of updated rows; 0 means no schedule has that ID.
            return await _connection.ExecuteAsync(
                "UPDATE Schedule SET Repeat=@Repeat, Rule=@Rule, Tags=@Tags, Time=@Time, LastRun=@LastRun WHERE ID=@ID",
                schedule
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Retrieves appropriate schedule for the given backup ID.
        /// </summary>
        /// <param name="backupId">The backup identifier.</param>
        public async Task<Schedule> GetForBackupAsync(long backupId)
        {
            // Tags must equal this string exactly, for example "ID=42" for backup 42; a schedule
            // whose Tags list several entries is not found here.
            string tagName = $"ID={backupId}";
            
            // ID is not selected, so the returned schedule carries its default ID; QueryFirstAsync
            // throws when nothing matches.
            return await _connection.QueryFirstAsync<Schedule>(
                "SELECT Repeat, Rule, Tags, Time, LastRun FROM Schedule WHERE Tags = @Tags",
                new { Tags = tagName }
            ).ConfigureAwait(false);
        }

        public async Task<int> DeleteAsync(long backupId)
        {
            // Uses the same exact-match tag as GetForBackupAsync, so only schedules tagged solely
            // with this backup are deleted.
            string tagName = $"ID={backupId}";

            return await _connection.ExecuteAsync(
                "DELETE FROM Schedule WHERE Tags=@Tags",
                new { Tags = tagName }
            ).ConfigureAwait(false);
        }
    }
}
