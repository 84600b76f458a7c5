/*
 * Holds one log message tied to an operation: timestamp, type, message text and exception text.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class LogData
    {
        public long ID { get; set; }
        public long OperationID { get; set; }
        public long Timestamp { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
    }
}
