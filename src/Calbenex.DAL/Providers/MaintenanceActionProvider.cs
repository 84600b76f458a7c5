using Calbenex.DAL.Entities;
using Calbenex.Interfaces.Database;
using System.Data;

namespace Calbenex.DAL.Providers
{
    /// <summary>
    /// DataAccess provider for the MaintenanceAction entity; no operation is called yet.
    /// </summary>
    public class MaintenanceActionProvider : IProvider<MaintenanceAction>
    {
        public MaintenanceActionProvider(IDbConnection connection)
        {
        }
    }
}
