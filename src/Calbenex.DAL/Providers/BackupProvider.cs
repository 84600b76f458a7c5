using Dapper;
using Calbenex.DAL.Entities;
using Calbenex.DAL.Extensions;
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
    /// DataAccess provider for the Backup entity
    /// </summary>
    public class BackupProvider : IProvider<Backup>
    {
        private readonly IDbConnection _connection;

        /// <summary>
        /// Gives the providers of the backup's sources, settings, filters, metadata and alerts.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        /// <summary>
        /// Constructs a new instance of the <see cref="BackupProvider"/> class
        /// </summary>
        /// <param name="connection"><see cref="IDbConnection"/> instance with an already established connection to the database</param>
        /// <param name="unitOfWork">Unit of work giving the other providers</param>
        public BackupProvider(IDbConnection connection, IUnitOfWork unitOfWork)
        {
            _connection = connection;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Retrieves the stored backups, without their child rows
        /// </summary>
        /// <returns>Collection of <see cref="Backup"/> objects</returns>
        public async Task<IEnumerable<Backup>> GetAsync()
        {
            var backups = await _connection.QueryAsync<Backup>("SELECT ID, \"Name\", Description, Tags, TargetURL, DBPath, Enabled FROM Backup");

            return backups.ToList();
        }

        /// <summary>
        /// Creates the backup row, then its sources, settings, filters, metadata and alerts
        /// </summary>
        /// <param name="backup">Backup to create</param>
        /// <returns>Identifier of the new backup</returns>
        public async Task<long> CreateAsync(IBackup backup)
        {
            // Tags are stored one a line, as Backup.MapFrom splits them.
            await _connection.ExecuteAsync(
                "INSERT INTO Backup (\"Name\", Description, Tags, TargetURL, DBPath, Enabled) VALUES (@Name, @Description, @Tags, @TargetURL, @DBPath, @Enabled)",
                new
                {
                    backup.Name,
                    backup.Description,
                    Tags = string.Join(Environment.NewLine, backup.Tags ?? new string[0]),
                    backup.TargetURL,
                    backup.DBPath,
                    backup.Enabled
                });

            var id = await _connection.GetLastInsertedRowId();

            await _unitOfWork.GetProvider<SourceProvider>().CreateAsync(id, backup.Sources);
            await _unitOfWork.GetProvider<SettingProvider>().CreateAsync(id, backup.Settings ?? new List<ISetting>());
            await _unitOfWork.GetProvider<FilterProvider>().CreateAsync(id, backup.Filters ?? new IFilter[0]);
            await _unitOfWork.GetProvider<MetadataProvider>().CreateAsync(id, backup.Metadata ?? new Dictionary<string, string>());
            await _unitOfWork.GetProvider<AlertProvider>().CreateAsync(id, backup.Alerts ?? new IAlert[0]);

            return id;
        }
    }
}
