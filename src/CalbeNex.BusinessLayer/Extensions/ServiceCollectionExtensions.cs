/*
 * Registers the business layer's managers, validators and import/export serializer in the
 * container as factory lambdas. The lambdas resolve their dependencies from the container when
 * they run and capture applicationSettings from the call. The serializer and validators are
 * registered first because the backup managers ask for them. Most managers build on the shared
 * IUnitOfWork, while the settings and error-log managers receive their providers directly.
 */
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Entities.Backups;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Calbenex.Interfaces.BusinessLayer.Validators;
using Calbenex.Interfaces.DependencyInjections;
using Calbenex.Interfaces.Serialization;
using Calbenex.DAL.Providers;
using Calbenex.Interfaces;
using CalbeNex.BusinessLayer.Managers;
using CalbeNex.BusinessLayer.Managers.Backups;
using CalbeNex.BusinessLayer.Serialization.Backups;
using CalbeNex.BusinessLayer.Validators;

namespace CalbeNex.BusinessLayer.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection InitBusinessLayer(this IServiceCollection serviceCollection, IApplicationSettings applicationSettings)
        {
			RegisterSerializer(serviceCollection);
            RegisterValidators(serviceCollection);

            // NotificationManager below resolves IServerSettingsManager, so it depends on this
            // registration as well as on the unit of work.
            serviceCollection.Register<IServerSettingsManager>((services) => new ServerSettingsManager(services.Get<SettingProvider>()));
            serviceCollection.Register<IErrorLogManager>((services) => new ErrorLogManager(services.Get<ErrorLogProvider>()));
            serviceCollection.Register<INotificationManager>(services => new NotificationManager(services.Get<Calbenex.Interfaces.Database.IUnitOfWork>(), services.Get<IServerSettingsManager>()));
			serviceCollection.Register<IFilterManager>((services) => new FilterManager(services.Get<Calbenex.Interfaces.Database.IUnitOfWork>()));
			serviceCollection.Register<IScheduleManager>((services) => new ScheduleManager(services.Get<Calbenex.Interfaces.Database.IUnitOfWork>()));

            // The validators resolved here are the ones RegisterValidators added, and
            // applicationSettings is the argument captured by this closure.
            serviceCollection.Register<IBackupManager, BackupManager>(services =>
            {
	            var unitOfWork = services.Get<Calbenex.Interfaces.Database.IUnitOfWork>();
	            var backupValidator = services.Get<IValidator<IBackup>>();
	            var scheduleValidator = services.Get<IValidator<ISchedule>>();
	            
	            return new BackupManager(applicationSettings, unitOfWork, backupValidator, scheduleValidator);
            });
            
            // Asks for the concrete BackupManager rather than IBackupManager, so it relies on the
            // two-type registration above keeping that type resolvable.
            serviceCollection.Register<IImportBackupManager>(services =>
            {
	            var unitOfWork = services.Get<Calbenex.Interfaces.Database.IUnitOfWork>();
	            var backupManager = services.Get<BackupManager>();
	            var importExportValidator = services.Get<IValidator<IImportExportBackup>>();
	            var importExportSerializer = services.Get<ISerializer<IImportExportBackup>>();
	            return new ImportBackupManager(applicationSettings, unitOfWork, backupManager, importExportValidator, importExportSerializer);
            });
            

            return serviceCollection;
        }
        
        /// <summary>
        /// Passes one ready-made serializer instance instead of a factory, so the same object is
        /// handed out on every resolution.
        /// </summary>
        private static void RegisterSerializer(IServiceCollection services)
        {
	        services.Register<ISerializer<IImportExportBackup>>(new ImportExportBackupSerializer());
        }

        /// <summary>
        /// Each validator is built from providers at resolution time, and the import/export
        /// validator composes the other two.
        /// </summary>
        private static void RegisterValidators(IServiceCollection serviceCollection)
        {
            serviceCollection.Register<IValidator<IBackup>>((services) =>
            {
                var backupProvider = services.Get<BackupProvider>();
                var settingProvider = services.Get<SettingProvider>();
                
                return new BackupValidator(backupProvider, settingProvider); 
            });
            
            serviceCollection.Register<IValidator<ISchedule>>((services) => 
                new ScheduleValidator(services.Get<ScheduleProvider>()));
            
            // Resolves the backup and schedule validators registered just above rather than
            // building new ones, so it applies the same rules to the backups and schedules inside
            // an import or export.
            serviceCollection.Register<IValidator<IImportExportBackup>>((services) =>
            {
	            var backupValidator = services.Get<IValidator<IBackup>>();
	            var scheduleValidator = services.Get<IValidator<ISchedule>>();
	            
	            return new ImportExportBackupValidator(backupValidator, scheduleValidator); 
            });
        }
    }
}
