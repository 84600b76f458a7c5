namespace Calbenex.DAL.Backup.DTO
{
    /// <summary>
    /// A file's ID, last modification and length in a fileset, with the hash and size of its metadata.
    /// </summary>
    public class FileLastModifiedWithMetaDTO
    {
        public long ID { get; set; }
        public long Lastmodified { get; set; }
        public long Length { get; set; }
        public string Metahash { get; set; }
        public long Metasize { get; set; }
    }
}
