namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Setting table
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Identifier of the backup job associated with the given rule, or negative if the setting applies to all backup jobs.
        /// </summary>
        public long BackupID { get; set; }

        /// <summary>
        /// Filter value describes if the setting applies to a specific parent directory. Set to empty to provide a default value for all paths in the backup.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Name of the setting
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value of the setting
        /// </summary>
        public string Value { get; set; }
    }
}
