namespace Calbenex.DAL.Backup.DTO
{
    /// <summary>
    /// Full hash and length of a blockset.
    /// </summary>
    public class HashSizeDTO
    {
        public string Hash { get; set; }
        public long Length { get; set; }
    }
}
