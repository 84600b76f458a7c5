using Calbenex.DAL.Providers;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Validators;
using System.Linq;
using System.Threading.Tasks;

namespace CalbeNex.BusinessLayer.Validators
{
    /// <summary>
    /// A backup is valid when it has a name that no stored backup has, a target URL and at least
    /// one source.
    /// </summary>
    internal class BackupValidator : IValidator<IBackup>
    {
        private readonly BackupProvider _backupProvider;

        public BackupValidator(BackupProvider backupProvider, SettingProvider settingProvider)
        {
            _backupProvider = backupProvider;
        }

        public async Task<bool> ValidateAsync(IBackup model)
        {
            if (string.IsNullOrWhiteSpace(model.Name) || string.IsNullOrWhiteSpace(model.TargetURL) || model.Sources == null || model.Sources.Length == 0)
                return false;

            return !(await _backupProvider.GetAsync()).Any(b => b.Name == model.Name);
        }
    }
}
