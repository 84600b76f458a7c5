using Calbenex.Interfaces;
using System.IO;

namespace Calbenex.DAL.Extensions
{
    public static class ApplicationSettingsExtensions
    {
        /// <summary>
        /// The server database file inside the data folder.
        /// </summary>
        public static string DatabasePath(this IApplicationSettings applicationSettings)
            => Path.Combine(applicationSettings.DataFolder, "Calbenex-server.sqlite");
    }
}
