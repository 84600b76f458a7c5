/*
 * Holds one data block record: its hash, its size and the ID of the volume that stores it.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class Block
    {
        public long ID { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public long VolumeID { get; set; }
    }
}
