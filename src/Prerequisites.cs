/*
 * Checks whether this machine meets the update requirements. The .NET Framework 4.x level is read
 * from the 32-bit view of the local machine registry, and the Windows version must be at least 6.1
 * on a non-server product. UpdateHelper refuses to install when the framework check returns
 * NotFourFive.
 */
using System;
using System.Runtime.InteropServices;

namespace Britetec.Utilities
{
    public static class Prerequisites
    {
        /// <summary>
        /// Mirrors the Win32 version structure field by field, so its field order must stay as it
        /// is for GetVersionEx to fill it.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        public static FrameworkVersion GetFrameworkVersion()
        {
            // The 32-bit registry view is requested explicitly, so a 64-bit process reads the same
            // key as a 32-bit one.
            using (var ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                // A missing key gives Unknown, which is distinct from NotFourFive.
                if (ndpKey == null) return FrameworkVersion.Unknown;

                // A missing Release value converts to 0, which falls through to NotFourFive.
                var releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));

                return CheckFor45DotVersion(releaseKey);
            }
        }

        // Checking the version using >= enables forward compatibility.
        private static FrameworkVersion CheckFor45DotVersion(int releaseKey)
        {
            // The thresholds are tested from highest to lowest, so the first match is the highest
            // level reached.
            if (releaseKey >= 379893)
            {
                return FrameworkVersion.FourFiveTwoOrLater;
            }
            if (releaseKey >= 378675)
            {
                return FrameworkVersion.FourFiveOneOrLater;
            }
            if (releaseKey >= 378389)
            {
                return FrameworkVersion.FourFiveOrLater;
            }
            // This line should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return FrameworkVersion.NotFourFive;
        }

        public static PlatformID GetOperatingSystemVersion()
        {
            return Environment.OSVersion.Platform;
        }

        public static bool IsMinimumOperatingSystem()
        {
            var osVersion = Environment.OSVersion;

            var isWinNt = false;

            switch (osVersion.Platform)
            {
                case PlatformID.Win32NT:
                    isWinNt = true;
                    break;

            }

            if (!isWinNt)
                return false;

            // Windows 8.1 is version 6.3.
            // Windows 8 is version 6.2.
            // Windows 7 is version 6.1.
            // Windows Vista is version 6.0.
            // Windows XP is version 5.1.

            var osVersionInfo = new OSVERSIONINFOEX
            {
                dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX))
            };

            // Only wProductType is used from the filled structure; the major and minor numbers
            // come from Environment.OSVersion.
            GetVersionEx(ref osVersionInfo);

            if (osVersion.Version.Major < 6) return false;
            // Worked cases: 6.0 fails, 6.1 passes, and 10.0 passes because the minor number is
            // checked only when the major is 6.
            if (osVersion.Version.Major == 6 && osVersion.Version.Minor < 1) return false;

            // 3 == VER_NT_SERVER
            if (osVersionInfo.wProductType == 3)
                return false;

            return true;
        }
    }
}
