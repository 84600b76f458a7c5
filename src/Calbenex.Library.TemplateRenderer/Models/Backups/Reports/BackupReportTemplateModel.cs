/*
 * Holds one backup report's data for the template, plus derived values: duration, readable sizes,
 * and the OS version, user name and machine name, which are read from the current environment on
 * each access.
 */
using System;
using System.Collections.Generic;

namespace Calbenex.Library.TemplateRenderer.Models.Backups.Reports
{
    public class BackupReportTemplateModel : TemplateModel
    {
        public string Name { get; set; }
        public DateTimeOffset? LastSuccessfulBackupDate { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public DateTimeOffset BeginTime { get; set; }
        /// <summary>
        /// An EndTime left at its default has zero ticks, so Duration is zero instead of a negative
        /// gap from BeginTime. For example, 10:00 to 10:05 gives five minutes.
        /// </summary>
        public TimeSpan Duration => EndTime.Ticks != 0 ? EndTime - BeginTime : new TimeSpan(0);
        public string TriggerType { get; set; }
        public string Result { get; set; }
        public IEnumerable<string> Errors { get; set; }
        public IEnumerable<string> Logs { get; set; }
        public IEnumerable<string> Files { get; set; }
        public IEnumerable<string> DeletedFiles { get; set; }
        public long SourceSize { get; set; }
        public long SavedSize { get; set; }

        public string OperatingSystem => Environment.OSVersion.ToString();
        public string UserName => Environment.UserName;
        public string SystemName => Environment.MachineName;
        public string SourceSizeString => ConvertUnit(SourceSize);
        public string SavedSizeString => ConvertUnit(SavedSize);

        /// <summary>
        /// Picks the largest binary unit the value reaches and rounds to two decimals, using the
        /// current culture's separator. So 1536 gives "1.5 KB", 1073741824 gives "1 GB", and 500
        /// gives "500 Bytes".
        /// </summary>
        private string ConvertUnit(long source)
        {
            var dblSourceSize = Convert.ToDouble(source);

            if (dblSourceSize >= 1024 * 1024 * 1024)
                return $"{Math.Round(dblSourceSize / Math.Pow(1024, 3), 2)} GB";
            if (dblSourceSize >= 1024 * 1024)
                return $"{Math.Round(dblSourceSize / Math.Pow(1024, 2), 2)} MB";
            if (dblSourceSize >= 1024)
                return $"{Math.Round(dblSourceSize / 1024, 2)} KB";

            return $"{dblSourceSize} Bytes";
        }
    }
}
