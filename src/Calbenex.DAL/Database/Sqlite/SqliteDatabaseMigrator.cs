/*
 * Before the regular migration, tries a legacy import when the database reports version -1, then
 * migrates with scripts found under the namespace of IDatabaseMigrator, Calbenex.DAL.Database.
 */
using Calbenex.DAL.Extensions;
using System;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Calbenex.DAL.Database.Sqlite
{
    class SqliteDatabaseMigrator : BaseSqliteDatabaseMigrator 
    {
        private readonly DbLegacyImporter _importer;
        protected override Type _manifestType => typeof(IDatabaseMigrator);
        public SqliteDatabaseMigrator(SqliteConnection connection, DbLegacyImporter importer) : base(connection)
        {
            _importer = importer;
        }
        public override async Task MigrateAsync()
        {
            if(await _connection.GetCurrentDbVersion() == -1)
            {
                // The import's returned version is ignored; the base class reads the version
                // again.
                await _importer.ImportIfExistAsync();
            }
            await base.MigrateAsync();
        }
    }
}
