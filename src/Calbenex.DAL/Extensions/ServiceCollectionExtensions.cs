using Calbenex.DAL.Database;
using Calbenex.DAL.Database.Sqlite;
using Calbenex.DAL.Entities;
using Calbenex.DAL.Providers;
using Calbenex.Interfaces;
using Calbenex.Interfaces.Database;
using Calbenex.Interfaces.DependencyInjections;
using Microsoft.Data.Sqlite;
using System;
using System.Data;

namespace Calbenex.DAL.Extensions
{
    /// <summary>
    /// <see cref="IServiceCollection"/> class extensions for registrating the Data Access Layer components for the Dependency Injection container
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the Data Access Layer components in the given <see cref="IServiceCollection"/>
        /// </summary>
        /// <param name="serviceCollection">Service container where to register the DAL components</param>
        /// <param name="applicationSettings">Application settings parameter to build the data provider components</param>
        /// <returns>The given serviceCollection instance for chained calls</returns>
        public static IServiceCollection InitDal(this IServiceCollection serviceCollection, IApplicationSettings applicationSettings)
        {
            // Fail early here, since the connection factory would otherwise hit the null only when
            // the connection is first resolved.
            if (applicationSettings is null)
                throw new ArgumentNullException(nameof(applicationSettings));

            // The database is registered first because UnitOfWork and every provider resolve
            // IDbConnection.
            RegisterDatabase(serviceCollection, applicationSettings);

            // The container is passed in so the unit of work can resolve providers lazily.
            serviceCollection.Register<IUnitOfWork, UnitOfWork>(services => new UnitOfWork(services.Get<IDbConnection>(), services));

            RegisterProviders(serviceCollection);

            return serviceCollection;
        }

        /// <summary>
        /// Registers the providers in the given <see cref="IServiceCollection"/>
        /// </summary>
        /// <param name="serviceCollection">Service container where to register the providers</param>
        /// <returns>The given serviceCollection instance for chained calls</returns>
        private static IServiceCollection RegisterProviders(this IServiceCollection serviceCollection)
        {
            // Each provider gets the IDbConnection the container hands out; whether all of them
            // share one connection depends on the container's lifetime rules.
            serviceCollection.Register<IProvider<Alert>, AlertProvider>(services => new AlertProvider(services.Get<IDbConnection>()));
            // BackupProvider also takes the unit of work, so it can reach the other providers and
            // transactions.
            serviceCollection.Register<IProvider<Backup>, BackupProvider>(services => new BackupProvider(services.Get<IDbConnection>(), services.Get<IUnitOfWork>()));
            serviceCollection.Register<IProvider<Notification>, NotificationProvider>(services => new NotificationProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<Filter>, FilterProvider>(services => new FilterProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<MaintenanceAction>, MaintenanceActionProvider>(services => new MaintenanceActionProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<Metadata>, MetadataProvider>(services => new MetadataProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<Schedule>, ScheduleProvider>(services => new ScheduleProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<Setting>, SettingProvider>(services => new SettingProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<ErrorLog>, ErrorLogProvider>(services => new ErrorLogProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<Source>, SourceProvider>(services => new SourceProvider(services.Get<IDbConnection>()));
            serviceCollection.Register<IProvider<Log>, LogProvider>(services => new LogProvider(services.Get<IDbConnection>()));
            return serviceCollection;
        }

        /// <summary>
        /// Registers the database components on the given <see cref="IServiceCollection"/>
        /// </summary>
        /// <param name="serviceCollection">Service container where to register the providers</param>
        /// <param name="applicationSettings">Settings parameter to build some components</param>
        /// <returns>The given serviceCollection instance for chained calls</returns>
        private static IServiceCollection RegisterDatabase(this IServiceCollection serviceCollection, IApplicationSettings applicationSettings)
        {
            // The factory ignores the container and opens a connection on the first resolve; the
            // connection is open when returned.
            serviceCollection.Register<IDbConnection, SqliteConnection>(() => CreateConnection(applicationSettings));

            serviceCollection.Register<DbLegacyImporter>(services =>
            {
                // Resolved as SqliteConnection, not as IDbConnection, so this depends on the
                // container mapping the concrete type to the same registration.
                var sqliteConnection = services.Get<SqliteConnection>();

                return new DbLegacyImporter(applicationSettings, sqliteConnection);
            });

            serviceCollection.Register<IDatabaseMigrator, SqliteDatabaseMigrator>(services =>
            {
                // The migrator and the importer both resolve SqliteConnection, so they can work on
                // the same connection.
                var connection = services.Get<SqliteConnection>();
                var dbLegacyImporter = services.Get<DbLegacyImporter>();

                return new SqliteDatabaseMigrator(connection, dbLegacyImporter);
            });

            return serviceCollection;
        }

        /// <summary>
        /// Creates a brand new <see cref="SqliteConnection"/> with the given settings provided by the application
        /// </summary>
        /// <param name="applicationSettings">Settings provided by the app</param>
        /// <returns>An opened <see cref="SqliteConnection"/></returns>
        private static SqliteConnection CreateConnection(IApplicationSettings applicationSettings)
        {
            // The file is created if it does not exist.
            var con = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = applicationSettings.DatabasePath(),
                Mode = SqliteOpenMode.ReadWriteCreate,
                Password = applicationSettings.Database.UseEncryption && !string.IsNullOrEmpty(applicationSettings.Database.Password) ? applicationSettings.Database.Password : null
            }.ToString());

            // Opened here because providers and extensions expect a connection that is already
            // open.
            con.Open();

            return con;
        }
    }
}
