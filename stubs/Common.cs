// Stand-in for part of the Duplicati.Library.Common library, which no registry here serves.
using System;

namespace Duplicati.Library.Common
{
    public static class Platform
    {
        public static bool IsClientWindows => OperatingSystem.IsWindows();
    }
}
