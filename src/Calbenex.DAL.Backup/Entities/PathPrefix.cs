/*
 * Holds one shared path prefix that file records reference through PrefixID.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class PathPrefix
    {
        public long ID { get; set; }
        public string Prefix { get; set; }
    }
}
