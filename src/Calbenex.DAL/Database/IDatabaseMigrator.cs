/*
 * Declares the single operation that brings a database schema up to date.
 */
using System.Threading.Tasks;

namespace Calbenex.DAL.Database
{
    public interface IDatabaseMigrator
    {
        Task MigrateAsync();
    }
}
