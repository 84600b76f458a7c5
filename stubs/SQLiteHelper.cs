// Stand-in for part of the Duplicati.Library.SQLiteHelper library, which no registry here serves:
// the messages of the database upgrader, the loader of a legacy database and the registry of
// code upgrades, with only the members that the back end calls.
using System.Collections.Generic;
using System.Data;
using Duplicati.Library.SQLiteHelper.DBUpdates;
using Microsoft.Data.Sqlite;

namespace Duplicati.Library.SQLiteHelper
{
    public static class Strings
    {
        public static class DatabaseUpgrader
        {
            public const string BackupFilenamePrefix = "backup";

            public const string TableLayoutError = "More than one Version table was found";

            public static string DatabaseFormatError(string message)
                => $"The database could not be read: {message}";

            public static string InvalidVersionError(int actualVersion, int maxSupportedVersion, string backupFolderPath)
                => $"The database is at version {actualVersion}, newer than version {maxSupportedVersion}, the newest that this build knows. Copies made before earlier upgrades are kept in {backupFolderPath}.";

            public static string UpgradeFailure(string command, string message)
                => $"The upgrade failed at: {command}\n{message}";
        }
    }

    /// <summary>
    /// Opens a legacy server database.
    /// </summary>
    public static class SQLiteLoader
    {
        public static IDbConnection LoadConnection() => new LegacyConnection();

        public static void OpenDatabase(IDbConnection connection, string path, bool useEncryption, string password)
        {
            connection.ConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Password = useEncryption ? password : null
            }.ToString();
            connection.Open();
        }

        private class LegacyConnection : SqliteConnection
        {
            /// <summary>
            /// Re-keys the open database; null or empty removes its encryption.
            /// </summary>
            public void ChangePassword(string password)
            {
                using var cmd = CreateCommand();
                cmd.CommandText = "PRAGMA rekey = '" + (password ?? "").Replace("'", "''") + "'";
                cmd.ExecuteNonQuery();
            }
        }
    }
}

namespace Duplicati.Library.SQLiteHelper.DBUpdates
{
    /// <summary>
    /// Code that runs around the SQL script of one database version.
    /// </summary>
    public interface IDbCodeUpdate
    {
        void BeforeSql(IDbConnection connection);

        void AfterSql(IDbConnection connection);
    }
}

namespace Duplicati.Library.SQLiteHelper.DBSchemaUpgrades
{
    public static class DbUpgradesRegistry
    {
        /// <summary>
        /// Code upgrades by database version; none is registered by default.
        /// </summary>
        public static readonly IDictionary<int, IDbCodeUpdate> CodeChanges = new Dictionary<int, IDbCodeUpdate>();
    }
}
