using System;

namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Entity model for the TempFile table
    /// </summary>
    public class TempFile
    {
        /// <summary>
        /// Identifier of the temporary file
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Purpose of the temporary file. Temporary files with no origin will not be touched.
        /// </summary>
        public string? Origin { get; set; }

        /// <summary>
        /// Location of the file on disk
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Time of creation
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Time after which the file can be removed.
        /// </summary>
        public DateTime Expires { get; set; }
    }
}
