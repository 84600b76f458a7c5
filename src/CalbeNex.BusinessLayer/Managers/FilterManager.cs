#region Dependencies

using Calbenex.DAL.Providers;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Calbenex.Interfaces.Database;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalbeNex.BusinessLayer.Entities.Backups;

#endregion

namespace CalbeNex.BusinessLayer.Managers
{
    /// <summary>
    /// Filter manager class.
    /// It allows to read the filters of a backup.
    /// </summary>
    internal class FilterManager : IFilterManager
    {
        #region Fields

        private readonly FilterProvider _filterProvider;

        #endregion

        #region Constructors

        public FilterManager(IUnitOfWork unitOfWork)
        {
            _filterProvider = unitOfWork.GetProvider<FilterProvider>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the filters of a backup, in their order of application.
        /// </summary>
        /// <param name="backupId">Id of the backup.</param>
        /// <returns>Backup filters.</returns>
        public async Task<IEnumerable<IFilter>> GetAsync(long backupId)
        {
            return Filter.MapFrom(await _filterProvider.GetAsync(backupId));
        }

        #endregion
    }
}
