// Stand-in for part of the Duplicati.Library.Utility library, which no registry here serves:
// only the members that the back end calls, written from those calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Duplicati.Library.Utility
{
    public static class Utility
    {
        internal static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC; a local or unspecified time is taken as local.
        /// </summary>
        public static long NormalizeDateTimeToEpochSeconds(DateTime value)
            => (long)Math.Floor((value.ToUniversalTime() - Epoch).TotalSeconds);

        public static string ByteArrayAsHexString(byte[] data)
            => string.Concat(data.Select(b => b.ToString("x2")));

        public static class Paths
        {
            private static string ApplicationData => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);

            /// <summary>
            /// The folder for the server's own files (with an optional subfolder), created when missing.
            /// </summary>
            public static string GetWritableLocation(string subfolder)
            {
                var path = Path.Combine(ApplicationData, "Calbenex", subfolder ?? "");
                Directory.CreateDirectory(path);
                return path;
            }

            /// <summary>
            /// The folders where an older install keeps its server database.
            /// </summary>
            public static IEnumerable<string> PotentialLocations()
            {
                yield return Path.Combine(ApplicationData, "Duplicati");
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Duplicati");
            }
        }
    }

    public static class Timeparser
    {
        /// <summary>
        /// The inverse of <see cref="Utility.NormalizeDateTimeToEpochSeconds"/>, as a UTC time.
        /// </summary>
        public static DateTime Int64ToDateTime(long seconds)
            => Utility.Epoch.AddSeconds(seconds);
    }
}
