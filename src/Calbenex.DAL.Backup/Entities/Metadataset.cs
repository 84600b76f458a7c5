/*
 * Holds one metadata record, which stores its content through the blockset named by BlocksetID.
 */
namespace Calbenex.DAL.Backup.Entities
{
    /// <summary>
    /// http://duplicati.readthedocs.io/en/latest/appendix-database-tables/#metadataset
    /// </summary>
    internal class Metadataset
    {
        public long ID { get; set; }
        public long BlocksetID { get; set; }
    }
}
