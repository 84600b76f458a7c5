/*
 * Holds the data folder path and database settings; Database starts as a new object.
 */
namespace Calbenex.Interfaces
{
    public class ApplicationSettings : IApplicationSettings
    {
        public string DataFolder { get; set; }

        public DatabaseSettings Database { get; set; } = new DatabaseSettings();
    }
}
