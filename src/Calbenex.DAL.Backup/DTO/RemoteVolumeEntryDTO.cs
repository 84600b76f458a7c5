/*
 * Plain data carrier for one remote volume: ID, name, type, size, hash, state and delete grace
 * time, all settable, with no logic of its own.
 */
namespace Calbenex.DAL.Backup.DTO
{
    /// <summary>
    /// The remote volume of a fileset.
    /// </summary>
    public class RemoteVolumeEntryDTO
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public string State { get; set; }
        public long DeleteGraceTime { get; set; }
    }
}
