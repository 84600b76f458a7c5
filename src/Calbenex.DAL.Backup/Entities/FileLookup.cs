/*
 * Holds one file record: its path prefix ID, path, data blockset ID and metadata ID.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class FileLookup
    {
        public long ID { get; set; }
        public long PrefixID { get; set; }
        public string Path { get; set; }
        public long BlocksetID { get; set; }
        public long MetadataID { get; set; }
    }
}
