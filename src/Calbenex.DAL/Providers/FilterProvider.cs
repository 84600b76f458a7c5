using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.Database;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// DataAccess provider for the Filter entity
    /// </summary>
    public class FilterProvider : IProvider<Filter>
    {
        private readonly IDbConnection _connection;

        /// <summary>
        /// Constructs a new instance of the <see cref="FilterProvider"/> class
        /// </summary>
        /// <param name="connection"><see cref="IDbConnection"/> instance with an already established connection to the database</param>
        public FilterProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Retrieves the filters of the given backup, in their order of application
        /// </summary>
        /// <param name="backupId">Identifier of the backup</param>
        /// <returns>Collection of <see cref="Filter"/> objects</returns>
        public async Task<IEnumerable<Filter>> GetAsync(long backupId)
        {
            var filters = await _connection.QueryAsync<Filter>(
                "SELECT BackupID, \"Order\", Include, Expression FROM Filter WHERE BackupID = @BackupId ORDER BY \"Order\"",
                new { BackupId = backupId });

            return filters.ToList();
        }

        /// <summary>
        /// Creates the filters of the given backup
        /// </summary>
        /// <param name="backupId">Identifier of the backup related to the filters</param>
        /// <param name="filters">Filters to create</param>
        /// <returns>Number of affected rows in the database</returns>
        public async Task<int> CreateAsync(long backupId, IEnumerable<IFilter> filters)
        {
            var rows = filters.Select(f => new Filter
            {
                BackupID = backupId,
                Order = f.Order,
                Include = f.Include,
                Expression = f.Expression
            });

            return await _connection.ExecuteAsync("INSERT INTO Filter (BackupID, \"Order\", Include, Expression) VALUES (@BackupID, @Order, @Include, @Expression)", rows);
        }
    }
}
