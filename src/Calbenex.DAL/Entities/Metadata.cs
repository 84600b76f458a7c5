namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Metadata table
    /// </summary>
    public class Metadata
    {
        /// <summary>
        /// Identifier of the backup job associated with the given rule.
        /// </summary>
        public long BackupID { get; set; }

        /// <summary>
        /// Name of the setting
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Value of the setting
        /// </summary>
        public string? Value { get; set; }
    }
}
