/*
 * Decides whether an import model is acceptable by delegating to the backup and schedule
 * validators. A missing backup fails at once and a null schedule is allowed. Because the operators
 * short-circuit, the schedule is checked only after the backup has passed.
 */
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Entities.Backups;
using Calbenex.Interfaces.BusinessLayer.Validators;
using System.Threading.Tasks;

namespace CalbeNex.BusinessLayer.Validators
{
    /// <summary>
    /// The model is valid when its backup is, and so is its schedule when it has one.
    /// </summary>
    internal class ImportExportBackupValidator : IValidator<IImportExportBackup>
    {
        private readonly IValidator<IBackup> _backupValidator;
        private readonly IValidator<ISchedule> _scheduleValidator;

        public ImportExportBackupValidator(IValidator<IBackup> backupValidator, IValidator<ISchedule> scheduleValidator)
        {
            _backupValidator = backupValidator;
            _scheduleValidator = scheduleValidator;
        }

        /// <summary>
        /// Answers false rather than throwing; the import manager turns a false answer into an
        /// ArgumentException.
        /// </summary>
        public async Task<bool> ValidateAsync(IImportExportBackup model)
        {
            return model.Backup != null
                && await _backupValidator.ValidateAsync(model.Backup)
                && (model.Schedule == null || await _scheduleValidator.ValidateAsync(model.Schedule));
        }
    }
}
