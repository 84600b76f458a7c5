/*
 * Bundles a backup, its schedule, a display-name dictionary, machine information and a creator
 * version string. The concrete-typed properties can be set directly. The explicit interface
 * members expose the same objects through their interface types with getters only.
 */
using System.Collections.Generic;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Entities.Backups;
using Calbenex.Interfaces.BusinessLayer.Systems;
using CalbeNex.BusinessLayer.Entities.Systems;

namespace CalbeNex.BusinessLayer.Entities.Backups
{
    internal class ImportExportBackup : IImportExportBackup
    {
        public string CreatedByVersion { get; set; }
        public Backup Backup { get; set; }
        public Schedule Schedule { get; set; }
        public Dictionary<string, string> DisplayNames { get; set; }
        public MachineInfo MachineInfo { get; set; }

        #region Interface Implementations
        IBackup IImportExportBackup.Backup => Backup;

        ISchedule IImportExportBackup.Schedule => Schedule;

        IDictionary<string, string> IImportExportBackup.DisplayNames => DisplayNames;

        IMachineInfo IImportExportBackup.MachineInfo => MachineInfo;
        #endregion
    }
}
