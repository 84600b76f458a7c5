/*
 * Reads a SQLite database's schema version and the last inserted row id. The version check first
 * counts tables named Version, then reads the highest stored value. Any failure is rethrown as a
 * user-facing format error.
 */
using Duplicati.Library.Interface;
using Duplicati.Library.SQLiteHelper;
using Microsoft.Data.Sqlite;
using Dapper;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Calbenex.DAL.Extensions
{
    public static class IDbConnectionExtensions
    {
        public static async Task<int> GetCurrentDbVersion(this SqliteConnection connection)
        {
            using var cmd = connection.CreateCommand();
            try
            {
                cmd.CommandText = "SELECT COUNT(*) FROM SQLITE_MASTER WHERE Name LIKE 'Version'";

                var tableExists = Convert.ToInt32(await cmd.ExecuteScalarAsync());

                // A count of 0 means no Version table and yields -1. More than one match throws,
                // and the catch below wraps that error too.
                switch (tableExists)
                {
                    case 0:
                        return -1;
                    case 1:
                        cmd.CommandText = @"SELECT max(Version) FROM Version";

                        return Convert.ToInt32(await cmd.ExecuteScalarAsync());
                    default:
                        throw new Exception(Strings.DatabaseUpgrader.TableLayoutError);
                }
            }
            catch (Exception ex)
            {
                throw new UserInformationException(Strings.DatabaseUpgrader.DatabaseFormatError(ex.Message), "DatabaseFormatError", ex);
            }
        }

        /// <summary>
        /// last_insert_rowid is tracked per connection, so call this on the same connection right
        /// after the INSERT.
        /// </summary>
        public static async Task<long> GetLastInsertedRowId(this IDbConnection connection) => await connection.QueryFirstAsync<long>("SELECT last_insert_rowid();");
    }
}
