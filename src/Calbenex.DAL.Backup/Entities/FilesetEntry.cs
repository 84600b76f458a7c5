/*
 * Records that a file belongs to a fileset, with its last-modified value.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class FilesetEntry
    {
        public long FilesetID { get; set; }
        public long FileID { get; set; }
        public long Lastmodified { get; set; }
    }
}
