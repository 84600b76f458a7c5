/*
 * Holds one remote volume row: name, hash, size, type, state, verification count and delete grace
 * time; RemoteVolumeProvider reads and writes these.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class RemoteVolume
    {
        public long ID { get; set; }
        public long OperationID { get; set; }
        public string Name { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public int VerificationCount { get; set; }
        public long DeleteGraceTime { get; set; }
    }
}
