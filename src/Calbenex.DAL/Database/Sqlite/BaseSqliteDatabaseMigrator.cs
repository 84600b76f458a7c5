/*
 * Brings a SQLite database up to the newest schema version using SQL scripts embedded as resources
 * in the assembly of _manifestType. MigrateAsync reads the stored version and runs the full schema
 * script when it is -1. It then applies each numbered script above the current version in
 * ascending order. Scripts pass through PreparseSQL, which keeps or drops {#if}/{#else}/{#endif}
 * blocks by evaluating conditions against the variables sqlite_version and db_version. Migrate
 * copies the database file first, copies it back if any statement or code hook fails, and finally
 * records the last applied number in the version table.
 */
using Duplicati.Library.Interface;
using Duplicati.Library.SQLiteHelper;
using Duplicati.Library.SQLiteHelper.DBSchemaUpgrades;
using Calbenex.DAL.Extensions;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using Duplicati.Library.SQLiteHelper.DBUpdates;

namespace Calbenex.DAL.Database.Sqlite
{
    public abstract class BaseSqliteDatabaseMigrator : IDatabaseMigrator
    {
        protected readonly SqliteConnection _connection;
        /// <summary>
        /// File path of the database, taken from the connection; backups are written beside it and
        /// copied back over it on failure.
        /// </summary>
        protected readonly string _sourcefile;


        /// <summary>
        /// Type whose assembly holds the scripts and whose namespace prefixes their resource names.
        /// </summary>
        protected abstract Type _manifestType { get; }
        /// <summary>
        /// With these defaults the resources are &lt;namespace&gt;.Database_schema.Schema.sql for
        /// initialization and &lt;namespace&gt;.Database_schema.&lt;n&gt;.&lt;anything&gt; for each
        /// migration number n.
        /// </summary>
        protected virtual string FOLDER_NAME => "Database_schema";
        protected virtual string SCHEMA_NAME => "Schema.sql";
        public BaseSqliteDatabaseMigrator(SqliteConnection connection)
        {
            _connection = connection;
            _sourcefile = connection.DataSource;
        }
        public virtual async Task MigrateAsync()
        {
            // The version read before any change; a result of -1 leads to running the schema
            // script below.
            var dbversion = await _connection.GetCurrentDbVersion();

            var versions = GetAllMigrationFilePaths();

            // The stored version may not exceed the number of migration scripts, so with scripts 1
            // to 5 a database at version 6 is rejected with an error that names its folder.
            if (dbversion > versions.Count)
                throw new UserInformationException(Duplicati.Library.SQLiteHelper.Strings.DatabaseUpgrader.InvalidVersionError(dbversion, versions.Count, Path.GetDirectoryName(_sourcefile)), "DatabaseVersionNotSupportedError");

            Dictionary<string, IComparable> preparserVars = null;

            // Preprocessor variables are only built when work remains, and their names match
            // case-insensitively. sqlite_version is left out if the engine's version string does
            // not parse as a Version, so a condition that uses it then throws.
            if (dbversion < versions.Count)
            {
                using (var cmd = _connection.CreateCommand())
                {
                    preparserVars = new Dictionary<string, IComparable>(StringComparer.OrdinalIgnoreCase);
                    cmd.CommandText = "SELECT sqlite_version()";
                    if (Version.TryParse(cmd.ExecuteScalar().ToString(), out var sqlite_version))
                        preparserVars["sqlite_version"] = sqlite_version;
                    preparserVars["db_version"] = dbversion;
                }
            }
            // A fresh database gets the whole schema script first, then its version is read again
            // so only scripts above what the schema set are applied.
            if(dbversion == -1)
            {
                await InitializeDatabase(preparserVars);
                dbversion = await _connection.GetCurrentDbVersion();
                preparserVars["db_version"] = dbversion;
            }
            if (versions.Count > dbversion)
            {
                // Keeps only script numbers above the current version; for a database at 3 with
                // scripts 1 to 5 this gives 4 and 5, still in ascending order.
                var versionsToMigrate = new SortedDictionary<int, string>(versions.Where(v => v.Key > dbversion).ToDictionary(v => v.Key, v => v.Value));
                await Migrate(preparserVars, versionsToMigrate);
            }
        }
        /// <summary>
        /// GetManifestResourceStream(Type, string) prefixes the name with the type's namespace, so
        /// this reads &lt;namespace&gt;.Database_schema.Schema.sql.
        /// </summary>
        private string GetInitializationQuery()
        {
            using (var s = new StreamReader(_manifestType.Assembly.GetManifestResourceStream(_manifestType, FOLDER_NAME + "." + SCHEMA_NAME)))
                return s.ReadToEnd();
        }
        /// <summary>
        /// Maps each script number to its text; several resources with the same number are appended
        /// into one entry in the order the assembly lists them.
        /// </summary>
        private SortedDictionary<int, string> GetAllMigrationFilePaths()
        {
            var versions = new SortedDictionary<int, string>();
            var prefix = _manifestType.Namespace + "." + FOLDER_NAME + ".";
            foreach (var s in _manifestType.Assembly.GetManifestResourceNames()
                .Where(s => s.StartsWith(prefix, StringComparison.Ordinal) && !s.Equals(prefix + SCHEMA_NAME)))
            {
                try
                {
                    // The version is the text between the prefix and the next dot, so
                    // "Calbenex.DAL.Database.Database_schema.3.AddIndex.sql" gives 3. Names that
                    // do not parse are skipped.
                    var vno = int.Parse(s.Substring(prefix.Length, s.IndexOf(".", prefix.Length + 1, StringComparison.Ordinal) - prefix.Length));
                    if (!versions.TryGetValue(vno, out var v))
                        v = "";

                    using (var reader = new StreamReader(_manifestType.Assembly.GetManifestResourceStream(s)))
                        versions[vno] = v + reader.ReadToEnd();
                }
                catch
                {

                }
            }
            return versions;
        }

        /// <summary>
        /// Runs the whole preprocessed schema script as a single command, unlike Migrate, which
        /// splits its scripts on semicolons.
        /// </summary>
        private async Task InitializeDatabase(Dictionary<string, IComparable> preparserVars)
        {
            var query = GetInitializationQuery();
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = PreparseSQL(query, preparserVars);
                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Builds a name next to the database of the form '&lt;prefix&gt; &lt;name&gt;
        /// &lt;timestamp&gt;.sqlite', trying up to ten timestamps 1.5 seconds apart (now, then +1.5
        /// s, +3 s and so on) until one does not exist; if all ten exist, the last candidate is
        /// returned.
        /// </summary>
        private string GenerateBackupFile()
        {
            var backupfile = string.Empty;
            for (var i = 0; i < 10; i++)
            {
                backupfile = Path.Combine(Path.GetDirectoryName(_sourcefile), Duplicati.Library.SQLiteHelper.Strings.DatabaseUpgrader.BackupFilenamePrefix + " " + Path.GetFileNameWithoutExtension(_sourcefile) + " " + (DateTime.Now + TimeSpan.FromSeconds(i * 1.5)).ToString("yyyyMMddhhmmss", System.Globalization.CultureInfo.InvariantCulture) + ".sqlite");
                if (!File.Exists(backupfile))
                    break;
            }

            if (!Directory.Exists(Path.GetDirectoryName(backupfile)))
                Directory.CreateDirectory(Path.GetDirectoryName(backupfile));
            return backupfile;
        }
        /// <summary>
        /// Applies the given scripts in key order inside one backup-and-restore scope; dbversion
        /// ends as the key of the last script completed, or -1 if none ran.
        /// </summary>
        private async Task Migrate(Dictionary<string, IComparable> preparserVars, SortedDictionary<int, string> versions)
        {
            int dbversion = -1;
            using (var cmd = _connection.CreateCommand())
            {
                var backupfile = string.Empty;
                var backupMade = false;
                try
                {
                    backupfile = GenerateBackupFile();
                    // Copying without overwrite means an existing file at the chosen name stops
                    // the migration before backupMade is set, so nothing is restored.
                    File.Copy(_sourcefile, backupfile, false);
                    backupMade = true;


                    foreach (var version in versions)
                    {
                        // A code change registered for this version number runs on the connection
                        // immediately before and after that version's SQL.
                        var hookFound = DbUpgradesRegistry.CodeChanges.TryGetValue(version.Key, out var dbCodeUpgrade);
                        if (hookFound)
                            dbCodeUpgrade.BeforeSql(_connection);

                        // Conditions in this script see db_version as the version in effect before
                        // it, e.g. 4 while applying script 5 after script 4.
                        var sql = PreparseSQL(version.Value, preparserVars);

                        // Each non-blank piece between semicolons runs as its own command;
                        // CommandText keeps the statement being run so the failure message can
                        // quote it.
                        foreach (var s in sql.Split(';'))
                            if (s.Trim().Length > 0)
                            {
                                cmd.CommandText = s;
                                await cmd.ExecuteNonQueryAsync();
                            }
                        if (hookFound)
                            dbCodeUpgrade.AfterSql(_connection);
                        
                        
                        preparserVars["db_version"] = version.Key;
                        dbversion = version.Key;
                    }

                    // The version table is written once, after all scripts succeed, and only if at
                    // least one ran.
                    if (dbversion > -1)
                    {
                        cmd.CommandText = string.Format("Update version SET Version = {0}", dbversion);
                        await cmd.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Only a copy made here is restored, with the connection closed and out of the
                    // pool so no open handle is left on the file; it is then opened again.
                    if (backupMade)
                    {
                        _connection.Close();
                        SqliteConnection.ClearPool(_connection);
                        File.Copy(backupfile, _sourcefile, true);
                        File.Delete(backupfile);
                        _connection.Open();
                    }

                    // The original exception stays as the inner exception; the message quotes the
                    // command text last set, which may be the version update.
                    throw new Exception(Duplicati.Library.SQLiteHelper.Strings.DatabaseUpgrader.UpgradeFailure(cmd.CommandText, ex.Message), ex);
                }
                finally
                {
                    // On success the backup is removed here; on failure it was already deleted
                    // after being copied back.
                    if (backupMade)
                        File.Delete(backupfile);
                }
            }

        }


        /// <summary>
        /// Evaluates a condition of the form 'variable operator literal'. For 'db_version &lt; 5'
        /// with db_version holding the int 3, '5' is converted to int and 3 &lt; 5 gives true.
        /// </summary>
        private bool EvalCondition(string cond, IDictionary<string, IComparable> vars)
        {
            var ops = new Dictionary<string, Func<IComparable, IComparable, Boolean>>() {
            { "<=", (x,y) => x.CompareTo(y) <= 0 },
            { ">=", (x,y) => x.CompareTo(y) >= 0 },
            { "!=", (x,y) => x.CompareTo(y) != 0 },
            { "==", (x,y) => x.CompareTo(y) == 0 },
            { "<", (x,y) => x.CompareTo(y) < 0 },
            { ">", (x,y) => x.CompareTo(y) > 0 },
            { "=", (x,y) => x.CompareTo(y) == 0 }
        };

            // Single-character operators may not be followed by '=', so '<=' is never read as '<'
            // followed by a literal starting with '='.
            var sops = "(" + string.Join("|", ops.Keys.Select(sop => System.Text.RegularExpressions.Regex.Escape(sop) + (sop.Length == 1 ? "(?!\\=)" : ""))) + ")";
            var expr = string.Format("^\\s*(?<VARIABLE>[a-zA-Z_][a-zA-Z0-9_]*)\\s*(?<OPERATOR>{0})(?<LITERAL>.*)$", sops);
            var res = System.Text.RegularExpressions.Regex.Match(cond, expr, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            if (!res.Success)
                throw new ArgumentException(string.Format("Malformed condition '{0}'.", cond));

            var variable = res.Groups["VARIABLE"].Value;
            var op = res.Groups["OPERATOR"].Value;
            // Everything after the operator, trimmed, is the literal.
            var literal = res.Groups["LITERAL"].Value.Trim();

            IComparable varval;
            if (!vars.TryGetValue(variable, out varval))
                throw new KeyNotFoundException(string.Format("Unknown variable '{0}' used in condition.", variable));

            IComparable litval;
            try
            {
                // The literal takes the variable's type: Version values go through Version.Parse,
                // so 'sqlite_version >= 3.25' compares as versions, while other types use
                // Convert.ChangeType with the invariant culture.
                if (varval.GetType() == typeof(System.Version))
                    litval = System.Version.Parse(literal);
                else
                    litval = (IComparable)Convert.ChangeType(literal, varval.GetType(), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format("Failed to convert literal '{0}' to desired type '{1}' for comparison", literal, varval.GetType().Name), ex);
            }

            return ops[op](varval, litval);
        }

        /// <summary>
        /// Resolves blocks written as {#if cond}...{#else}...{#endif}, where the else part is
        /// optional and a suffix such as _1 ({#if_1 ...}...{#endif_1}) pairs the markers so blocks
        /// can nest. With db_version 2, '{#if db_version &lt; 3}A{#else}B{#endif}' becomes 'A'; a
        /// false condition with no else removes the block.
        /// </summary>
        private string PreparseSQL(string sql, IDictionary<string, IComparable> vars)
        {
            var conds = "\\{\\#if(?<NEST>(_\\d*)?)\\s+(?<CONDITION>[^\\}]*)}(?<THENPART>.*?)(?:\\{\\#else\\k<NEST>\\}(?<ELSEPART>.*?))?\\{\\#endif\\k<NEST>\\}";
            var matches = System.Text.RegularExpressions.Regex.Matches(sql, conds, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            var res = new StringBuilder();

            var pos = 0;
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                var cond = m.Groups["CONDITION"].Value;
                var thenpart = m.Groups["THENPART"].Value;
                var elsepart = m.Groups["ELSEPART"].Success ? m.Groups["ELSEPART"].Value : null;

                // Text before this block is copied unchanged.
                res.Append(sql.Substring(pos, m.Index - pos));

                // The chosen branch is parsed again, so blocks nested inside it with a different
                // suffix are resolved too.
                if (EvalCondition(cond, vars))
                    res.Append(PreparseSQL(thenpart, vars));
                else if (elsepart != null)
                    res.Append(PreparseSQL(elsepart, vars));

                pos = m.Index + m.Length;
            }

            res.Append(sql.Substring(pos, sql.Length - pos));
            return res.ToString();
        }

    }
}
