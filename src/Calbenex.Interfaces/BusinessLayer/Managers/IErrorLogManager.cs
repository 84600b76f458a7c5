/*
 * Reads error log entries a page at a time; the tests show newest first, with offset rows skipped.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calbenex.Interfaces.BusinessLayer.Entities;

namespace Calbenex.Interfaces.BusinessLayer.Managers
{
    public interface IErrorLogManager
    {
        Task<IEnumerable<IErrorLog>> GetErrorLogAsync(int pagesize, int offset);
    }
}
