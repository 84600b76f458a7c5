/*
 * Holds one configuration entry as a string key and a string value.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class Configuration
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
