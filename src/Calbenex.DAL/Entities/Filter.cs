namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Filter table
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// Identifier of the backup job associated with the given rule.
        /// </summary>
        public long BackupID { get; set; }

        /// <summary>
        /// Order of application of the rule (lowest first).
        /// </summary>
        public long Order { get; set; }

        /// <summary>
        /// Whether this rule refers to files in an inclusive case (false = exclude)
        /// </summary>
        public bool Include { get; set; }

        /// <summary>
        /// Filter expression to match against
        /// </summary>
        public string? Expression { get; set; }
    }
}
