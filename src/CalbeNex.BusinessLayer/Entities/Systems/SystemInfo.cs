/*
 * Describes the host machine and the current user from runtime and environment APIs, computing
 * each property again on every read so that nothing is cached.
 */
using Calbenex.Interfaces.BusinessLayer.Systems;
using System.Runtime.InteropServices;
using System.Security;

namespace CalbeNex.BusinessLayer.Entities.Systems
{
    public class SystemInfo : ISystemInfo
    {
        public string OperatingSystem => GetOperatingSystem();
        
        public string OperatingSystemDescription => RuntimeInformation.OSDescription;

        /// <summary>
        /// Checks Windows, then Linux, then macOS and returns the first match, so any other
        /// platform reads as "Unknown".
        /// </summary>
        private string GetOperatingSystem()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return "Windows";
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return "Linux";
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return "macOS";
            }

            return "Unknown";
        }
        
        public string ComputerName => System.Environment.MachineName;

		/// <summary>
		/// Account name of the user running this process, not necessarily an interactive user.
		/// </summary>
		public string LoggedUserName => System.Environment.UserName;
    }
}
