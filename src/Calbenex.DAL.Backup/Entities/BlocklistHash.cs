/*
 * Holds one block-list hash of a blockset, ordered within that blockset by Index.
 */
namespace Calbenex.DAL.Backup.Entities
{
    internal class BlocklistHash
    {
        public long BlocksetID { get; set; }
        public long Index { get; set; }
        public string Hash { get; set; }
    }
}
