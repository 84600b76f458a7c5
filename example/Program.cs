// The caller's part: starts the back end on a data folder, then imports a backup from JSON.
// Usage: Calbenex.Example <data-folder> <backup.json> <default-target-url>
using System;
using System.IO;
using Calbenex.DAL.Database;
using Calbenex.DAL.Extensions;
using Calbenex.Interfaces;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Calbenex.Interfaces.DependencyInjections;
using CalbeNex.BusinessLayer.Extensions;

// Exit code 2 means wrong usage, 1 a refused import and 0 a finished import.
if (args.Length != 3)
{
    Console.Error.WriteLine("Usage: Calbenex.Example <data-folder> <backup.json> <default-target-url>");
    return 2;
}

// The full path makes a relative folder resolve against the current directory; CreateDirectory
// does nothing when the folder already exists.
var settings = new ApplicationSettings { DataFolder = Path.GetFullPath(args[0]) };
Directory.CreateDirectory(settings.DataFolder);

var services = new ServiceCollection();
services.InitDal(settings).InitBusinessLayer(settings);

await services.Get<IDatabaseMigrator>().MigrateAsync();

var serverSettings = services.Get<IServerSettingsManager>();
await serverSettings.SetServerSettingAsync("default-backup-targeturl", args[2]);

long id;
try
{
    // Any exception ends here with exit code 1, whether reading the file fails (for instance,
    // because it is missing) or the import refuses the JSON.
    id = await services.Get<IImportBackupManager>().ImportFromJsonAsync(File.ReadAllText(args[1]));
}
catch (Exception e)
{
    Console.Error.WriteLine($"Import refused: {e.Message}");
    return 1;
}

Console.WriteLine($"Imported backup {id}");
foreach (var setting in await serverSettings.GetAsync(id))
    Console.WriteLine($"  setting {setting.Name} = {setting.Value}");
// Schedules are fetched without passing the new ID, unlike the settings above.
foreach (var schedule in await services.Get<IScheduleManager>().GetAsync())
    Console.WriteLine($"  schedule {schedule.ID}: tags {string.Join(",", schedule.Tags)}, repeat {schedule.Repeat}, time {schedule.Time:u}, rule {schedule.Rule}");
return 0;
