/*
 * Tests for the data layer. Some go through a full back end from TestBackEnd and check the schema,
 * encryption and schedule lookups on its database. Others hand a bare SQLite file to a small
 * migrator subclass and pick the script set through a marker type, to test the order of numbered
 * scripts, the version check and rollback on failure. The legacy-import test changes a
 * process-wide environment variable, so it sits in its own collection that runs apart from the
 * others.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Calbenex.DAL.Database.Sqlite;
using Calbenex.DAL.Entities;
using Calbenex.DAL.Extensions;
using Calbenex.DAL.Providers;
using Dapper;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Duplicati.Library.Interface;
using Duplicati.Library.Utility;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Calbenex.Tests
{
    public class DalTests
    {
        [Fact]
        public async Task MigratingCreatesTheSchemaOnceAtVersionZero()
        {
            var backEnd = await new TestBackEnd().MigratedAsync();
            var connection = backEnd.Get<SqliteConnection>();

            Assert.True(System.IO.File.Exists(backEnd.Settings.DatabasePath()));
            Assert.Equal(0, await connection.GetCurrentDbVersion());
            var tables = connection.Query<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToList();
            foreach (var table in new[] { "Backup", "Schedule", "Source", "Filter", "Option", "Metadata", "Alert", "Notification", "ErrorLog" })
                Assert.Contains(table, tables);

            // A second run on the same database must be a no-op: still one row in Version and
            // still version 0.
            await backEnd.Get<Calbenex.DAL.Database.IDatabaseMigrator>().MigrateAsync();
            Assert.Equal(1, connection.QuerySingle<long>("SELECT COUNT(*) FROM Version"));
            Assert.Equal(0, await connection.GetCurrentDbVersion());
        }

        [Fact]
        public async Task AnEncryptedDatabaseCannotBeReadWithoutItsPassword()
        {
            var backEnd = await new TestBackEnd("secret").MigratedAsync();
            var path = backEnd.Settings.DatabasePath();

            using (var withPassword = new SqliteConnection($"Data Source={path};Password=secret"))
            {
                withPassword.Open();
                // With the matching password the file opens and reads as a normal migrated
                // database.
                Assert.Equal(0, await withPassword.GetCurrentDbVersion());
            }
            using var without = new SqliteConnection($"Data Source={path}");
            without.Open();
            // Without the password, reading the version throws UserInformationException rather
            // than returning a value.
            await Assert.ThrowsAsync<UserInformationException>(() => without.GetCurrentDbVersion());
        }

        /// <summary>
        /// Reuses the base migrator's logic but points its script lookup at a type chosen per test,
        /// so each test selects the Good or Bad script set.
        /// </summary>
        private class ScriptedMigrator : BaseSqliteDatabaseMigrator
        {
            private readonly Type _scripts;
            public ScriptedMigrator(SqliteConnection connection, Type scripts) : base(connection) => _scripts = scripts;
            protected override Type _manifestType => _scripts;
        }

        private static SqliteConnection NewDatabase()
        {
            // Each call makes a fresh file under the temp folder, so tests never share a database
            // and the migrator starts from an empty file.
            var connection = new SqliteConnection($"Data Source={System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".sqlite")};Pooling=False");
            connection.Open();
            return connection;
        }

        [Fact]
        public async Task NumberedScriptsRunInOrderPastTheCurrentVersion()
        {
            var connection = NewDatabase();
            await new ScriptedMigrator(connection, typeof(Migrations.Good.Scripts)).MigrateAsync();

            // The rows and their rowid order show which scripts ran and that script three ran
            // after script two; Version then reads 3.
            Assert.Equal(new[] { "two", "three after two" }, connection.Query<string>("SELECT Name FROM Steps ORDER BY rowid"));
            Assert.Equal(3, await connection.GetCurrentDbVersion());

            // Version 4 is past the highest script, 3, so a later migration run must refuse with
            // UserInformationException instead of running anything.
            connection.Execute("UPDATE Version SET Version = 4");
            await Assert.ThrowsAsync<UserInformationException>(() => new ScriptedMigrator(connection, typeof(Migrations.Good.Scripts)).MigrateAsync());
        }

        [Fact]
        public async Task AFailingScriptLeavesTheDatabaseAsItWas()
        {
            var connection = NewDatabase();
            var migrator = new ScriptedMigrator(connection, typeof(Migrations.Bad.Scripts));

            // The error message must name what is "Missing", and the Steps rows written earlier
            // must be rolled back.
            var error = await Assert.ThrowsAsync<Exception>(() => migrator.MigrateAsync());

            Assert.Contains("Missing", error.Message);
            Assert.Equal(0, connection.QuerySingle<long>("SELECT COUNT(*) FROM Steps"));
            Assert.Equal(0, await connection.GetCurrentDbVersion());
            // Only the database file itself may start with its own name, so the failed run leaves
            // no other file beside it.
            Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(connection.DataSource), System.IO.Path.GetFileNameWithoutExtension(connection.DataSource) + "*"));

            // Older copies hold every name the migrator tries: no copy can be made, so neither the
            // database nor those copies are touched.
            var taken = NewDatabase();
            var folder = System.IO.Path.GetDirectoryName(taken.DataSource);
            var name = System.IO.Path.GetFileNameWithoutExtension(taken.DataSource);
            // The loop writes 65 files, from five seconds before now to 59 seconds after, filling
            // every name the migrator could try during this test.
            for (var second = -5; second < 60; second++)
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, $"backup {name} {DateTime.Now.AddSeconds(second):yyyyMMddhhmmss}.sqlite"), "older copy");

            await Assert.ThrowsAsync<Exception>(() => new ScriptedMigrator(taken, typeof(Migrations.Bad.Scripts)).MigrateAsync());

            Assert.Equal(0, await taken.GetCurrentDbVersion());
            // Still exactly 65 copies: the failed migration neither added a copy nor overwrote
            // one.
            Assert.Equal(65, System.IO.Directory.GetFiles(folder, $"backup {name} *").Length);
        }

        [Fact]
        public async Task SchedulesMatchWholeBackupTagsOnly()
        {
            var backEnd = await new TestBackEnd().MigratedAsync();
            var connection = backEnd.Get<IDbConnection>();
            // Backup 1 is enabled and backup 12 is disabled. The tag "ID=12" starts with "ID=1",
            // so a plain prefix match would also hit the enabled backup.
            connection.Execute("INSERT INTO Backup (ID, Name, TargetURL, Enabled) VALUES (1, 'one', 'file:///a', 1), (12, 'twelve', 'file:///b', 0)");
            var schedules = backEnd.Get<ScheduleProvider>();
            await schedules.CreateAsync(new Schedule { Tags = "ID=12", Repeat = "1D" });

            // No schedule comes back for enabled backups, so "ID=12" was not matched against
            // backup 1.
            Assert.Empty(await schedules.GetByBackupStatusAsync(true));
            Assert.Equal("ID=12", (await schedules.GetByBackupStatusAsync(false)).Single().Tags);
        }
    }

    /// <summary>
    /// The collection turns off parallel runs, because the environment variable below is shared by
    /// the whole process.
    /// </summary>
    [CollectionDefinition(nameof(LegacyImportTests), DisableParallelization = true)]
    [Collection(nameof(LegacyImportTests))]
    public class LegacyImportTests
    {
        [Fact]
        public async Task FirstStartImportsTheOlderServerDatabase()
        {
            // Every back end looks for an older database under the application-data folder, so
            // this test points that folder at its own and runs apart from the others.
            var appData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Each run gets a fresh folder name, so no older database from an earlier run can be
            // found there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calbenex-" + Guid.NewGuid().ToString("N")));
            try
            {
                var older = await new TestBackEnd().MigratedAsync();
                await older.Get<IServerSettingsManager>().SetServerSettingAsync("user-email", "admin@example.org");
                await older.Get<IServerSettingsManager>().SetServerSettingAsync("max-upload-speed", "5MB");
                // The connection is closed so that the file can be moved below.
                older.Get<SqliteConnection>().Close();
                // The older database is placed in the first location the older server looks in,
                // under the name it uses.
                var legacyPath = System.IO.Path.Combine(Utility.Paths.PotentialLocations().First(), "Duplicati-server.sqlite");
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(legacyPath));
                System.IO.File.Move(older.Settings.DatabasePath(), legacyPath);

                // A second back end on its own data folder migrates, finds the older file and
                // imports its server settings.
                var settings = (await new TestBackEnd().MigratedAsync()).Get<IServerSettingsManager>();

                Assert.Equal("admin@example.org", await settings.GetServerSettingAsync("user-email"));
                Assert.Equal("5MB", await settings.GetServerSettingAsync("max-upload-speed"));
                // After import the older file no longer exists at its old path.
                Assert.False(System.IO.File.Exists(legacyPath));
            }
            finally
            {
                // Restored in finally, so a failed assertion cannot leave the redirected folder in
                // place for other tests.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            }
        }
    }
}

namespace Calbenex.Tests.Migrations.Good
{
    /// <summary>
    /// An empty class used only as a type handle; the migrator gets its script set through it.
    /// </summary>
    internal class Scripts { }
}

namespace Calbenex.Tests.Migrations.Bad
{
    internal class Scripts { }
}
