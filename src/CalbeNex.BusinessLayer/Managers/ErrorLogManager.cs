/*
 * Serves paged reads of error log entries by handing the page size and offset straight to
 * ErrorLogProvider and returning its rows.
 */
#region Dependencies

using Calbenex.DAL.Providers;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Managers;
using System.Collections.Generic;
using System.Threading.Tasks;

#endregion

namespace CalbeNex.BusinessLayer.Managers
{

    /// <summary>
    /// Error Log manager class.
    /// It allows to handle all read operations on the error logs lines.
    /// </summary>
    internal class ErrorLogManager : IErrorLogManager
    {

        #region Fields

        private readonly ErrorLogProvider _errorLogProvider;

        #endregion

        #region Constructors

        public ErrorLogManager(ErrorLogProvider errorLogProvider)
        {
            _errorLogProvider = errorLogProvider;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs no range checks, so zero or negative pagesize and offset reach the provider as
        /// given.
        /// </summary>
        public async Task<IEnumerable<IErrorLog>> GetErrorLogAsync(int pagesize, int offset)
        {
            return await _errorLogProvider.GetAsync(pagesize, offset);
        }

        #endregion
    }
}
