namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the Schedule table
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// Identifier of the scheduled job
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// A semicolon-separated list of tags. Each entry has one of three forms: name:url identifies a backup job by its name and configured target url, id:n identifies a backup by its identifier, all triggers a run on all jobs
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// The configured time 
        /// </summary>
        public long Time { get; set; }

        /// <summary>
        /// An interval string like "1D". Either Repeat or Rule must be provided.
        /// </summary>
        public string Repeat { get; set; }

        /// <summary>
        /// The last performed run, or 0
        /// </summary>
        public long LastRun { get; set; }

        /// <summary>
        /// A calendar event.
        /// </summary>
        public string Rule { get; set; }
    }
}
