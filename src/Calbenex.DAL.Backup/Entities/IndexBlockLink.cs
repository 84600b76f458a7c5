/*
 * Links an index volume ID to a block volume ID it covers.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class IndexBlockLink
    {
        public long IndexVolumeID { get; set; }
        public long BlockVolumeID { get; set; }
    }
}
