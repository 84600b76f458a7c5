namespace Calbenex.Interfaces
{
    /// <summary>
    /// Settings that the server hands to the back end when it starts it.
    /// </summary>
    public interface IApplicationSettings
    {
        /// <summary>
        /// Folder holding the server database and the databases of imported backups.
        /// </summary>
        string DataFolder { get; }

        DatabaseSettings Database { get; }
    }

    public class DatabaseSettings
    {
        /// <summary>
        /// The server database is encrypted when this is on and a password is set.
        /// </summary>
        public bool UseEncryption { get; set; }

        public string Password { get; set; }
    }
}
