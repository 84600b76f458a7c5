namespace CalbeNex.BusinessLayer.Entities.Backups.Enums
{
    public static class Settings
    {
        /// <summary>
        /// The default place to look for the backup target URL
        /// </summary>
        public const string DEFAULT_BACKUP_TARGETURL = "default-backup-targeturl";

        /// <summary>
        /// This string is prepended to all backup destinations
        /// to uniquely identify a machine.
        /// </summary>
        public const string BASE_PATH = "backup-target-folder-path-prefix";

        /// <summary>
        /// Setting for the administrators email
        /// </summary>
        public const string USER_EMAIL = "user-email";

        /// <summary>
        /// The filepath.
        /// </summary>
        public const string SSH_KEY_FILEPATH = "ssh-keyfile";

        /// <summary>
        /// Setting key for an error that has not been acknowledged yet.
        /// </summary>
        public const string UNACKED_ERROR = "unacked-error";
        /// <summary>
        /// Setting key for a warning that has not been acknowledged yet.
        /// </summary>
        public const string UNACKED_WARNING = "unacked-warning";
        /// <summary>
        /// Setting key for the upload speed limit.
        /// </summary>
        public const string UPLOAD_SPEED_LIMIT = "max-upload-speed";
        /// <summary>
        /// Setting key for the download speed limit.
        /// </summary>
        public const string DOWNLOAD_SPEED_LIMIT = "max-download-speed";
    }
}
