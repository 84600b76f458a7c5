using Calbenex.DAL.Entities;
using Calbenex.Interfaces.Database;
using System.Data;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// DataAccess provider for the Log entity; no operation is called yet.
    /// </summary>
    public class LogProvider : IProvider<Log>
    {
        public LogProvider(IDbConnection connection)
        {
        }
    }
}
