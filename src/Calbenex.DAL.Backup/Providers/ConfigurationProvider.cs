/*
 * Stores key/value configuration in the Configuration table. Reads come from GetAsync,
 * GetFirstAsync or Exists, while SetConfiguration replaces the whole table with the given
 * dictionary. Key and Value are quoted in the SQL because both are SQL keywords.
 */
using Dapper;
using Calbenex.DAL.Backup.Entities;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Backup.Providers
{
    /// <summary>
    /// Provider for <see cref="Configuration"/>
    /// </summary>
    internal class ConfigurationProvider
    {
        private readonly IDbConnection _connection;

        private const string BASE_SELECT_QUERY = @"SELECT ""Key"", ""Value"" FROM Configuration";

        public ConfigurationProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Get all.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Configuration>> GetAsync()
        {
            return await _connection.QueryAsync<Configuration>(BASE_SELECT_QUERY);
        }

        /// <summary>
        /// Get first for key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns></returns>
        public async Task<Configuration> GetFirstAsync(string key)
        {
            // QueryFirstAsync throws when no row has this key, so callers that are unsure should
            // check Exists first.
            return await _connection.QueryFirstAsync<Configuration>(
                @"SELECT ""Key"", ""Value"" FROM Configuration WHERE ""Key"" = @Key",
                param: new { Key = key }
            );
        }

        /// <summary>
        /// Exist key.
        /// </summary>
        /// <param name="key">Key.</param>
        public async Task<bool> Exists(string key)
        {
            // A count of 2 or more still means true.
            return await _connection.QueryFirstOrDefaultAsync<int>(
                @"SELECT COUNT(*) FROM Configuration WHERE ""Key"" = @Key",
                param: new { Key = key }
            ) != 0;
        }

        /// <summary>
        /// Set configuration.
        /// </summary>
        /// <param name="configurations">Configurations to set.</param>
        /// <returns></returns>
        public async Task SetConfiguration(IDictionary<string, string> configurations)
        {
            // The dictionary is projected into an array so Dapper receives a list and runs the
            // INSERT once per element.
            var inputs = configurations
                .Select(
                    x =>
                        new Configuration
                        {
                            Key = x.Key,
                            Value = x.Value
                        }
                )
                .ToArray();

            // Every existing row is removed, so any key missing from the dictionary is gone
            // afterwards; an empty dictionary leaves the table empty.
            await _connection.ExecuteAsync(@"DELETE FROM Configuration");

            await _connection.ExecuteAsync(
                @"INSERT INTO Configuration (""Key"", ""Value"") VALUES (@Key, @Value)",
                param: inputs
            );
        }
    }
}
