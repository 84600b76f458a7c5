/*
 * Builds a back end on a fresh data folder, registering the data layer and then the business layer
 * on one service collection. Tests resolve services through Get, and MigratedAsync runs the
 * migrator before returning this same instance.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Calbenex.DAL.Database;
using Calbenex.DAL.Extensions;
using Calbenex.Interfaces;
using Calbenex.Interfaces.DependencyInjections;
using CalbeNex.BusinessLayer.Extensions;

namespace Calbenex.Tests
{
    /// <summary>
    /// A back end on a new temp data folder, joined as a caller joins it.
    /// </summary>
    public class TestBackEnd
    {
        public ApplicationSettings Settings { get; }
        public ServiceCollection Services { get; } = new ServiceCollection();

        public TestBackEnd(string password = null)
        {
            Settings = new ApplicationSettings { DataFolder = Path.Combine(Path.GetTempPath(), "calbenex-" + Guid.NewGuid().ToString("N")) };
            // Encryption is on only when a password is given.
            Settings.Database.UseEncryption = password != null;
            Settings.Database.Password = password;
            Directory.CreateDirectory(Settings.DataFolder);
            Services.InitDal(Settings).InitBusinessLayer(Settings);
        }

        public T Get<T>() => Services.Get<T>();

        /// <summary>
        /// Returns this instance so a test can construct, migrate and use the back end in one
        /// expression.
        /// </summary>
        public async Task<TestBackEnd> MigratedAsync()
        {
            await Get<IDatabaseMigrator>().MigrateAsync();
            return this;
        }
    }
}
