using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// DataAccess provider for the Alert entity
    /// </summary>
    public class AlertProvider : IProvider<Alert>
    {
        private readonly IDbConnection _connection;

        /// <summary>
        /// Constructs a new instance of the <see cref="AlertProvider"/> class
        /// </summary>
        /// <param name="connection"><see cref="IDbConnection"/> instance with an already established connection to the database</param>
        public AlertProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Creates the alerts of the given backup; the trigger levels are stored one a line.
        /// </summary>
        /// <param name="backupId">Identifier of the backup related to the alerts</param>
        /// <param name="alerts">Alerts to create</param>
        /// <returns>Number of affected rows in the database</returns>
        public async Task<int> CreateAsync(long backupId, IEnumerable<IAlert> alerts)
        {
            var rows = alerts.Select(a => new Alert
            {
                BackupID = backupId,
                Recipient = a.Recipient,
                TriggerLevels = string.Join(Environment.NewLine, a.TriggerLevels)
            });

            return await _connection.ExecuteAsync("INSERT INTO Alert (BackupID, Recipient, TriggerLevels) VALUES (@BackupID, @Recipient, @TriggerLevels)", rows);
        }
    }
}
