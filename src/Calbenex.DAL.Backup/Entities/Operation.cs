/*
 * Holds one operation row: its ID, a description and a timestamp; other records point to it
 * through OperationID.
 */
namespace Calbenex.DAL.Backup.Entities
{
    /// <summary>
    /// http://duplicati.readthedocs.io/en/latest/appendix-database-tables/#operation
    /// </summary>
    public class Operation
    {
        public long ID { get; set; }
        public string Description { get; set; }
        public long Timestamp { get; set; }
    }
}
