/*
 * Adds or updates a named setting in a collection of settings, changing the collection in place.
 */
#region Dependencies

using System.Collections.Generic;
using System.Linq;
using Calbenex.Interfaces;
using Calbenex.Interfaces.BusinessLayer.Entities;
using CalbeNex.BusinessLayer.Entities.Backups;

#endregion

namespace CalbeNex.BusinessLayer.Extensions
{
    public static class SettingExtensions
    {
        /// <summary>
        /// Names are matched with case-sensitive ordinal equality. A missing name gets a new
        /// Setting with an empty filter. An existing name is left alone unless overrideIfExists is
        /// true, and then only the first match is changed.
        /// </summary>
        public static void Set(this ICollection<ISetting> values, string name, string value, bool overrideIfExists = false)
        {
            if (!values.Any(v => v.Name == name))
            {
                values.Add(
                    new Setting
                    {
                        Name = name,
                        Value = value,
                        Filter = ""
                    });
            }
            else if (overrideIfExists)
            {
                values.First(s => s.Name == name).Value = value;
            }
        }
    }
}
