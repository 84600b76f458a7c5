namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    public interface IErrorLog
    {
        long BackupID { get; }
        string Message { get; }
        string Exception { get; }
        string Timestamp { get; }
    }
}
