/*
 * Holds one file row with its path already in full, its data blockset ID and metadata ID, without
 * a PrefixID.
 */
namespace Calbenex.DAL.Backup.Entities.views
{
    /// <summary>
    /// http://duplicati.readthedocs.io/en/latest/appendix-database-tables/#filelookup
    /// </summary>
    internal class vFile
    {
        public long ID { get; set; }
        public string Path { get; set; }
        public long BlocksetID { get; set; }
        public long MetadataID { get; set; }
    }
}
