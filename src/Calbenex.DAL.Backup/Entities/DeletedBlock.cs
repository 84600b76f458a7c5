/*
 * Holds a deleted block's ID, hash, size and the ID of its volume.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class DeletedBlock
    {
        public long ID { get; set; }
        public string Hash { get; set; }
        public ulong Size { get; set; }
        public long VolumeID { get; set; }
    }
}
