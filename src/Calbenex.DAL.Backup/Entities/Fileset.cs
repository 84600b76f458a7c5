/*
 * Holds one fileset: its operation, storing volume, full-backup flag and timestamp.
 */
namespace Calbenex.DAL.Backup.Entities
{
    public class Fileset
    {
        public long ID { get; set; }
        public long OperationID { get; set; }
        public long VolumeID { get; set; }
        public int IsFullBackup { get; set; }
        public long Timestamp { get; set; }
    }
}
