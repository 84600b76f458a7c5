namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Source table
    /// </summary>
    public class Source
    {
        /// <summary>
        /// Identifier of the backup job associated with the given rule.
        /// </summary>
        public long BackupID { get; set; }

        /// <summary>
        /// Path of the file or folder to backup
        /// </summary>
        public string Path { get; set; }
    }
}
