using System.Collections.Generic;
using Calbenex.Interfaces.BusinessLayer.Systems;

namespace Calbenex.Interfaces.BusinessLayer.Entities.Backups
{
    /// <summary>
    /// A backup with its schedule as it is exported and imported.
    /// </summary>
    public interface IImportExportBackup
    {
        IBackup Backup { get; }
        ISchedule Schedule { get; }
        IDictionary<string, string> DisplayNames { get; }
        IMachineInfo MachineInfo { get; }
    }
}
