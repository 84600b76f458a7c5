/*
 * Holds one logged remote operation: the owning operation's ID, when it ran, which kind of
 * operation it was, the remote path it touched and a free-text data field.
 */
namespace Calbenex.DAL.Backup.Entities
{
    /// <summary>
    /// http://duplicati.readthedocs.io/en/latest/appendix-database-tables/#remoteoperation
    /// https://github.com/duplicati/duplicati/blob/2b6684bdc2c3b092ac4cd48163a7e3f127681aef/Duplicati/Library/Main/Operation/DeleteHandler.cs#L59
    /// </summary>
    public class RemoteOperation
    {
        public long ID { get; set; }
        public long OperationID { get; set; }
        public long Timestamp { get; set; }
        public string Operation { get; set; }
        public string Path { get; set; }
        public string Data { get; set; }
    }
}
