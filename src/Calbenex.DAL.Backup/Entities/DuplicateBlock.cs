/*
 * Pairs a block ID with the ID of another volume holding it.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class DuplicateBlock
    {
        public long BlockID { get; set; }
        public long VolumeID { get; set; }
    }
}
