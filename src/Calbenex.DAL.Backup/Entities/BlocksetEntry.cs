/*
 * Links a blockset to one block, with Index giving that block's position.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class BlocksetEntry
    {
        public long BlocksetID { get; set; }
        public long Index { get; set; }
        public long BlockID { get; set; }
    }
}
