/*
 * Moves a legacy Duplicati-server.sqlite database, found in one of the known locations, into the
 * database at the configured path, then deletes the legacy file. ImportIfExistAsync finds the
 * file. On Windows clients ImportAsync first calls ChangePassword with null on it through the
 * older SQLite loader, then copies everything across with SQLCipher's export into a target keyed
 * with the configured password. The result is the version read from the main connection
 * afterwards, or -1 when no legacy file exists.
 */
using Calbenex.DAL.Extensions;
using Calbenex.Interfaces;
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Data;
using System.Threading.Tasks;
using Duplicati.Library.SQLiteHelper;
using Duplicati.Library.Common;
using Duplicati.Library.Utility;

namespace Calbenex.DAL.Database.Sqlite
{
    class DbLegacyImporter
    {
        private readonly IApplicationSettings _applicationSettings;
        private readonly SqliteConnection _connection;
        public DbLegacyImporter(IApplicationSettings applicationSettings, SqliteConnection connection)
        {
            _applicationSettings = applicationSettings;
            _connection = connection;

        }
        public async Task<int> ImportIfExistAsync()
        {
            var legacyLocations = Utility.Paths.PotentialLocations();

            var legacyDbPath = string.Empty;
            // The first location that contains the file is used.
            foreach (var baseLoc in legacyLocations)
            {
                var path = Path.Combine(baseLoc, "Duplicati-server.sqlite");
                if (File.Exists(path))
                {
                    legacyDbPath = path; break;
                }
            }
            if (string.IsNullOrEmpty(legacyDbPath))
                return -1;

            await ImportAsync(legacyDbPath);

            return await _connection.GetCurrentDbVersion();
        }
        private async Task ImportAsync(string legacyDbPath)
        {
            if (Platform.IsClientWindows)
            {
                using (IDbConnection legacyConnection = SQLiteLoader.LoadConnection())
                {
                    SQLiteLoader.OpenDatabase(legacyConnection, legacyDbPath, _applicationSettings.Database.UseEncryption, _applicationSettings.Database.Password);
                    // ChangePassword is looked up by reflection because IDbConnection does not
                    // expose it; it is called with null on the opened legacy file.
                    legacyConnection.GetType().GetMethod("ChangePassword", new Type[] { typeof(string) }).Invoke(legacyConnection, new object[] { null });
                }
            }
            // The legacy file is then opened through Microsoft.Data.Sqlite with no key, as the
            // export source.
            using (var tmpConnection = new SqliteConnection("Data Source=" + legacyDbPath))
            {
                await tmpConnection.OpenAsync();

                await ExportDatabaseWithKeyAsync(tmpConnection, _applicationSettings.DatabasePath(), _applicationSettings.Database.Password);
            }
            // Pools are cleared and pending finalizers are run so no leftover handle keeps the
            // legacy file open when it is deleted.
            SqliteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            File.Delete(legacyDbPath);

        }

        /// <summary>
        /// Attaches the target path as 'exported' with the given key, copies schema and data into
        /// it with sqlcipher_export, then detaches it.
        /// </summary>
        public async Task ExportDatabaseWithKeyAsync(SqliteConnection connection, string databasePath, string key = null)
        {
            using (var command = connection.CreateCommand())
            {

                command.CommandText = "ATTACH DATABASE @databasePath AS exported KEY @key";
                command.Parameters.AddWithValue("@databasePath", databasePath);
                // A null key is sent as an empty string; the parameters are then cleared because
                // the later statements take none.
                command.Parameters.AddWithValue("@key", key ?? string.Empty);
                await command.ExecuteNonQueryAsync();
                command.Parameters.Clear();

                command.CommandText = "SELECT sqlcipher_export('exported')";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DETACH DATABASE exported";
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
