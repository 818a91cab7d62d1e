// Stand-in for the SystemInformation library, which can't be had here: this machine's system info, read through
// Microsoft.VisualBasic's ComputerInfo and Environment.
using System;
using Microsoft.VisualBasic.Devices;

namespace SystemInformation
{
    public class SysInfo
    {
        public string Name { get; set; }
        public string OSFullName { get; set; }
        public string OSPlatform { get; set; }
        public string OSVersion { get; set; }
        public string ServicePack { get; set; }
        public ulong TotalPhysicalMemory { get; set; }
        public ulong AvailablePhysicalMemory { get; set; }
    }

    public class Utils
    {
        public SysInfo GetSysInfo()
        {
            var info = new ComputerInfo();
            return new SysInfo
            {
                Name = Environment.MachineName,
                OSFullName = info.OSFullName,
                OSPlatform = info.OSPlatform,
                OSVersion = info.OSVersion,
                ServicePack = Environment.OSVersion.ServicePack,
                TotalPhysicalMemory = info.TotalPhysicalMemory,
                AvailablePhysicalMemory = info.AvailablePhysicalMemory
            };
        }
    }
}
