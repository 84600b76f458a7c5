/*
 * A read-only error log entry that exposes only its message text.
 */
namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    public interface IErrorLog
    {
        string Message { get; }
    }
}
