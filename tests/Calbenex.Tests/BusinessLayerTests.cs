/*
 * End-to-end tests of the business layer against a migrated back end: importing a backup from
 * JSON, refusing and rolling back bad imports, notifications, schedules, server settings and the
 * SSH key, paged error logs, and the setting list helper. The import tests first store a default
 * target URL, because the import merges its query into every imported URL and reads it on each
 * call. Import JSON comes from one template with placeholders for the name, the sources and the
 * target. Services and the data folder are reached through TestBackEnd's Get and Settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calbenex.DAL.Providers;
using Calbenex.Entity.Serialization;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Managers;
using CalbeNex.BusinessLayer.Entities.Backups;
using CalbeNex.BusinessLayer.Entities.Notifications;
using CalbeNex.BusinessLayer.Extensions;
using Dapper;
using Xunit;

namespace Calbenex.Tests
{
    public class BusinessLayerTests
    {
        /// <summary>
        /// NAME, SOURCES and TARGET are placeholders that Json replaces. The schedule tag names the
        /// exported ID 7, and the rule lists a name that is not a weekday next to one written in
        /// lowercase.
        /// </summary>
        private const string BackupJson = @"{
  ""CreatedByVersion"": ""2.0.0.0"",
  ""Backup"": {
    ""ID"": ""7"", ""Name"": ""NAME"", ""Description"": ""My documents"", ""Tags"": [""work""],
    ""TargetURL"": ""TARGET?keep=1"", ""DBPath"": ""/old/place/ABCDEF.sqlite"",
    ""Sources"": SOURCES,
    ""Settings"": [{ ""Filter"": """", ""Name"": ""encryption-module"", ""Value"": ""aes"" }, { ""Filter"": """", ""Name"": ""dblock-size"", ""Value"": ""50mb"" }],
    ""Filters"": [{ ""Order"": 0, ""Include"": false, ""Expression"": ""*.tmp"" }],
    ""Metadata"": { ""LastBackupDate"": ""20260101T000000Z"" },
    ""Alerts"": [{ ""Recipient"": ""admin@example.org"", ""TriggerLevels"": [""Error"", ""Warning""] }]
  },
  ""Schedule"": { ""ID"": 3, ""Tags"": [""ID=7""], ""Time"": ""2026-01-01T02:00:00Z"", ""Repeat"": ""1D"", ""LastRun"": ""2025-12-31T02:00:00Z"", ""Rule"": ""AllowedWeekDays=Monday,Funday,friday"" }
}";

        /// <summary>
        /// A migrated back end whose default target URL has one query parameter; that parameter is
        /// then merged into every imported target.
        /// </summary>
        private static async Task<TestBackEnd> BackEndWithDefaultUrlAsync()
        {
            var backEnd = await new TestBackEnd().MigratedAsync();
            await backEnd.Get<IServerSettingsManager>().SetServerSettingAsync("default-backup-targeturl", "file:///unused?auth-token=abc");
            return backEnd;
        }

        /// <summary>
        /// TARGET becomes a file URL to a "target" folder inside the test data folder, so the
        /// connection check runs locally and can create that folder.
        /// </summary>
        private static string Json(TestBackEnd backEnd, string name = "Documents", string sources = @"[""/home/user/docs/"", ""/home/user/photos/""]")
            => BackupJson.Replace("NAME", name).Replace("SOURCES", sources)
                .Replace("TARGET", "file://" + Path.Combine(backEnd.Settings.DataFolder, "target"));

        [Fact]
        public async Task ImportStoresTheBackupDisabledWithAllItsParts()
        {
            var backEnd = await BackEndWithDefaultUrlAsync();
            var target = Path.Combine(backEnd.Settings.DataFolder, "target");

            var id = await backEnd.Get<IImportBackupManager>().ImportFromJsonAsync(Json(backEnd));

            // The store was empty before, so the imported backup is the single row.
            var backup = (await backEnd.Get<BackupProvider>().GetAsync()).Single();
            Assert.Equal(id, backup.ID);
            // The backup is stored disabled even though the export does not say so.
            Assert.False(backup.Enabled);
            // Only the file name of the exported database path survives, now joined to the data
            // folder.
            Assert.Equal(Path.Combine(backEnd.Settings.DataFolder, "ABCDEF.sqlite"), backup.DBPath);
            // The imported keep=1 stays first and the default's parameter follows it.
            Assert.Equal($"file://{target}?keep=1&auth-token=abc", backup.TargetURL);
            // The folder did not exist before the import; the missing-folder handling of the
            // connection check created it.
            Assert.True(Directory.Exists(target));
            Assert.Equal(new[] { "/home/user/docs/", "/home/user/photos/" }, (await backEnd.Get<SourceProvider>().GetAsync(id)).Select(s => s.Path));
            // Settings keep the order they had in the JSON.
            Assert.Equal(new[] { "encryption-module", "dblock-size" }, (await backEnd.Get<IServerSettingsManager>().GetAsync(id)).Select(s => s.Name));
            Assert.Equal("*.tmp", (await backEnd.Get<IFilterManager>().GetAsync(id)).Single().Expression);
            Assert.Equal("20260101T000000Z", (await backEnd.Get<MetadataProvider>().GetAsync(id)).Single().Value);
            // Trigger levels are stored as one text joined with the platform newline, so the alert
            // row is read with a raw query.
            Assert.Equal("Error" + Environment.NewLine + "Warning", backEnd.Get<IDbConnection>().QuerySingle<string>("SELECT TriggerLevels FROM Alert WHERE BackupID = @id", new { id }));
            // Asked with false because the imported backup is disabled; the default call would
            // return nothing.
            var schedule = (await backEnd.Get<IScheduleManager>().GetByBackupStatusAsync(false)).Single();
            // The exported tag "ID=7" is rewritten to name the backup's new ID.
            Assert.Equal(new[] { $"ID={id}" }, schedule.Tags);
            Assert.Equal(new DateTime(2026, 1, 1, 2, 0, 0, DateTimeKind.Utc), schedule.Time);
        }

        [Fact]
        public async Task ImportRefusesATakenNameOrNoSourcesAndStoresNothing()
        {
            var backEnd = await BackEndWithDefaultUrlAsync();
            var imports = backEnd.Get<IImportBackupManager>();
            // The first import succeeds; a second one with the same name and a third with an empty
            // source list are both refused with ArgumentException.
            await imports.ImportFromJsonAsync(Json(backEnd));

            await Assert.ThrowsAsync<ArgumentException>(() => imports.ImportFromJsonAsync(Json(backEnd)));
            await Assert.ThrowsAsync<ArgumentException>(() => imports.ImportFromJsonAsync(Json(backEnd, "Other", "[]")));

            // Exactly one backup and one schedule remain, so the refused imports stored nothing.
            Assert.Single(await backEnd.Get<BackupProvider>().GetAsync());
            Assert.Single(await backEnd.Get<IScheduleManager>().GetAsync());
        }

        [Fact]
        public async Task ImportRollsBackWhenStoringFails()
        {
            var backEnd = await BackEndWithDefaultUrlAsync();
            // With the Alert table gone the add fails inside the transaction; the assertions check
            // that no backup or source row survives the rollback.
            backEnd.Get<IDbConnection>().Execute("DROP TABLE Alert");

            await Assert.ThrowsAnyAsync<Exception>(() => backEnd.Get<IImportBackupManager>().ImportFromJsonAsync(Json(backEnd)));

            Assert.Empty(await backEnd.Get<BackupProvider>().GetAsync());
            Assert.Empty(await backEnd.Get<SourceProvider>().GetAsync());
        }

        [Fact]
        public async Task NotificationsAreAddedArchivedSeenAndDeleted()
        {
            var backEnd = await new TestBackEnd().MigratedAsync();
            var notifications = backEnd.Get<INotificationManager>();
            // The type is given as text: "error" maps to NotificationType.Error, and an unknown
            // text such as "fatal" makes the builder throw ArgumentException. A null exception is
            // read back as an empty string.
            var error = new NotificationBuilder().Type("error").Title("Backup failed").Message("disk full").Exception(null).BackupID("1").Build();

            var id = await notifications.AddAsync(error);

            var stored = await notifications.GetAsync(id);
            Assert.Equal(NotificationType.Error, stored.Type);
            Assert.Equal("disk full", stored.Message);
            Assert.Equal("", stored.Exception);
            // An error sets unacked-error to "true" and leaves unacked-warning unset, so reading
            // it gives null.
            Assert.Equal("true", await backEnd.Get<IServerSettingsManager>().GetServerSettingAsync("unacked-error"));
            Assert.Null(await backEnd.Get<IServerSettingsManager>().GetServerSettingAsync("unacked-warning"));

            // Once archived, the notification is missing from default reads but kept when
            // retrieveArchived is true; GetAsync throws for it without the flag, and for an ID
            // that does not exist even with the flag.
            await notifications.ArchiveAsync(id);
            Assert.Empty(await notifications.GetAllAsync());
            Assert.Single(await notifications.GetAllAsync(true));
            await Assert.ThrowsAsync<InvalidOperationException>(() => notifications.GetAsync(id));
            Assert.True((await notifications.GetAsync(id, true)).IsArchieved);
            await Assert.ThrowsAsync<InvalidOperationException>(() => notifications.GetAsync(id + 1, true));

            await notifications.MarkAsSeenAsync(id);
            Assert.True((await notifications.GetAsync(id, true)).HasBeenSeen);

            // Delete reports one row removed, after which nothing is left, archived or not.
            Assert.Equal(1, await notifications.DeleteAsync(id));
            Assert.Empty(await notifications.GetAllAsync(true));
            Assert.Throws<ArgumentException>(() => new NotificationBuilder().Type("fatal"));
        }

        [Fact]
        public async Task SchedulesAreReadAndUpdated()
        {
            var backEnd = await BackEndWithDefaultUrlAsync();
            var id = await backEnd.Get<IImportBackupManager>().ImportFromJsonAsync(Json(backEnd));
            var schedules = backEnd.Get<IScheduleManager>();
            // The import stored exactly one schedule, the one read here.
            var stored = (await schedules.GetAsync()).Single();

            // "Monday,Funday,friday" yields Monday and Friday: the unknown name is dropped and the
            // lowercase name still matches.
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, stored.AllowedDays);
            // The default call returns only schedules of enabled backups, and the imported backup
            // is disabled.
            Assert.Empty(await schedules.GetByBackupStatusAsync());

            // A schedule built with the stored ID replaces tags, repeat, time and rule; LastRun is
            // copied over so it stays the same.
            var changed = new ScheduleBuilder().ID(stored.ID).Tags(new[] { $"ID={id}", "nightly" }).Repeat("2D").Rule("")
                .Time(new DateTime(2026, 2, 1, 0, 0, 0, DateTimeKind.Utc)).LastRun(stored.LastRun).Build();
            // One row is updated.
            Assert.Equal(1, await schedules.UpdateAsync(changed));

            var updated = (await schedules.GetByBackupStatusAsync(false)).Single();
            Assert.Equal("2D", updated.Repeat);
            Assert.Equal(new[] { $"ID={id}", "nightly" }, updated.Tags);
            Assert.Equal(new DateTime(2026, 2, 1, 0, 0, 0, DateTimeKind.Utc), updated.Time);
            // With an empty rule, AllowedDays is null rather than an empty array.
            Assert.Null(updated.AllowedDays);
        }

        [Fact]
        public async Task ServerSettingsAndSshKey()
        {
            var backEnd = await new TestBackEnd().MigratedAsync();
            var settings = backEnd.Get<IServerSettingsManager>();
            var provider = backEnd.Get<SettingProvider>();

            // Setting the same name twice overwrites the value and leaves one server setting row.
            await settings.SetServerSettingAsync("user-email", "a@example.org");
            await settings.SetServerSettingAsync("user-email", "admin@example.org");
            Assert.Equal("admin@example.org", await settings.GetServerSettingAsync("user-email"));
            Assert.Single(await settings.GetAsync(SettingProvider.SERVER_SETTINGS_ID));
            // A server setting is not visible as a global backup setting; the two are read
            // separately.
            Assert.Null(await settings.GetGlobalBackupSettingAsync("user-email"));
            // With no ssh-keyfile global setting, GetSshKey returns null.
            Assert.Null(await settings.GetSshKey());

            // StoreSshKey writes the key and returns its path; GetSshKey finds the key only after
            // an ssh-keyfile global setting points at that path.
            var keyPath = await settings.StoreSshKey("PRIVATE KEY");
            await provider.CreateAsync(SettingProvider.GLOBAL_BACKUP_SETTINGS_ID, new[] { new Setting { Name = "ssh-keyfile", Value = keyPath, Filter = "" } });
            Assert.Equal(keyPath, await settings.GetGlobalBackupSettingAsync("ssh-keyfile"));
            Assert.Equal("PRIVATE KEY", await settings.GetSshKey());

            // When ssh-keyfile names a file that does not exist, GetSshKey throws
            // ArgumentException.
            await provider.DeleteAsync(SettingProvider.GLOBAL_BACKUP_SETTINGS_ID);
            await provider.CreateAsync(SettingProvider.GLOBAL_BACKUP_SETTINGS_ID, new[] { new Setting { Name = "ssh-keyfile", Value = Path.Combine(backEnd.Settings.DataFolder, "missing"), Filter = "" } });
            await Assert.ThrowsAsync<ArgumentException>(() => settings.GetSshKey());
        }

        [Fact]
        public async Task ErrorLogPagesWalkFromTheNewest()
        {
            var backEnd = await new TestBackEnd().MigratedAsync();
            // Five rows m1 to m5 with increasing timestamp texts, so m5 is the newest.
            foreach (var n in Enumerable.Range(1, 5))
                backEnd.Get<IDbConnection>().Execute("INSERT INTO ErrorLog (BackupID, Message, Timestamp) VALUES (0, @Message, @Timestamp)", new { Message = "m" + n, Timestamp = "2026-01-0" + n });
            var errors = backEnd.Get<IErrorLogManager>();

            // Page size 2 with offset 0 gives the two newest rows; offset 2 skips those two and
            // gives m3 then m2.
            Assert.Equal(new[] { "m5", "m4" }, (await errors.GetErrorLogAsync(2, 0)).Select(e => e.Message));
            Assert.Equal(new[] { "m3", "m2" }, (await errors.GetErrorLogAsync(2, 2)).Select(e => e.Message));
        }

        [Fact]
        public void SettingSetAddsKeepsOrOverrides()
        {
            var values = new List<ISetting>();

            // Without the override flag a second Set keeps the first value; with true the value is
            // replaced. The filter of a new setting is empty.
            values.Set("max-upload-speed", "1MB");
            values.Set("max-upload-speed", "2MB");
            Assert.Equal("1MB", values.Single().Value);

            values.Set("max-upload-speed", "3MB", true);
            Assert.Equal("3MB", values.Single().Value);
            Assert.Equal("", values.Single().Filter);
        }
    }
}
