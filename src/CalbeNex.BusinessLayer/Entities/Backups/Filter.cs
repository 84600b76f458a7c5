/*
 * Carries one filter rule as its order, include flag and expression, which MapFrom copies
 * unchanged from the stored row. The collection overload maps each row lazily, so every
 * enumeration builds new objects.
 */
using Calbenex.Interfaces.BusinessLayer.Entities;
using System.Collections.Generic;
using System.Linq;
using DAL = Calbenex.DAL;

namespace CalbeNex.BusinessLayer.Entities.Backups
{
    internal class Filter : IFilter
    {
        public long Order { get; set; }
        public bool Include { get; set; }
        public string Expression { get; set; }

        #region Public Methods

        public static Filter MapFrom(DAL.Entities.Filter dbModel)
        {
            return new Filter
            {
                Order = dbModel.Order,
                Include = dbModel.Include,
                Expression = dbModel.Expression
            };
        }

        public static IEnumerable<Filter> MapFrom(IEnumerable<DAL.Entities.Filter> dbModel)
        {
            return dbModel.Select(MapFrom);
        }

        #endregion Public Methods
    }
}
