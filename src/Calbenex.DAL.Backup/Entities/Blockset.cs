/*
 * Holds a blockset's ID, total length and full hash; the two constants name fixed negative
 * blockset IDs.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class Blockset
    {
        public const long FOLDER_BLOCKSET_ID = -100;
        public const long SYMLINK_BLOCKSET_ID = -200;
        public long ID { get; set; }
        public long Length { get; set; }
        public string FullHash { get; set; }
    }
}
