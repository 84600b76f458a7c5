/*
 * Holds one version entry as an ID and a version string.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class VersionType
    {
        public long ID { get; set; }
        public string Version { get; set; }
    }
}
