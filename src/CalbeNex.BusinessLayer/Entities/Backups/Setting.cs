/*
 * Holds one named setting value together with its filter string. MapFrom copies the filter, name
 * and value from the stored row and leaves Argument null. The collection overload maps each row
 * lazily when enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using DAL = Calbenex.DAL;

namespace CalbeNex.BusinessLayer.Entities.Backups
{
    public class Setting : Calbenex.Interfaces.BusinessLayer.Entities.ISetting
    {
        public string Filter { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public Duplicati.Library.Interface.ICommandLineArgument Argument { get; set; }
        public static Setting MapFrom(DAL.Entities.Setting dbModel)
        {
            return new Setting()
            {
                Filter = dbModel.Filter,
                Name = dbModel.Name,
                Value = dbModel.Value
            };
        }
        public static IEnumerable<Setting> MapFrom(IEnumerable<DAL.Entities.Setting> dbModel)
        {
            return dbModel.Select(MapFrom);
        }

    }
}
