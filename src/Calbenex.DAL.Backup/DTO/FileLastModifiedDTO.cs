namespace Calbenex.DAL.Backup.DTO
{
    /// <summary>
    /// A file's ID and last modification in a fileset, with its length when it was read.
    /// </summary>
    public class FileLastModifiedDTO
    {
        public long ID { get; set; }
        public long Lastmodified { get; set; }
        public long? Length { get; set; }
    }
}
