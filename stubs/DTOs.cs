// Stand-in for VTS.Client.DTOs, the data types of the VTS update server's client, which can't be had here:
// the members that Britetec.Utilities uses and no others.
using System;

namespace VTS.Client.DTOs
{
    public class Computer
    {
        public string ComputerId { get; set; }
        public string LocationId { get; set; }
        public bool Frozen { get; set; }
    }

    public class TransactionLog
    {
        public int TransactionLogId { get; set; }
        public string ComputerId { get; set; }
        public bool AutoupdateDisabled { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Name { get; set; }
        public string OSFullName { get; set; }
        public string OSPlatform { get; set; }
        public string OSVersion { get; set; }
        public string ServicePack { get; set; }
        public ulong TotalPhysicalMemory { get; set; }
        public ulong AvailablePhysicalMemory { get; set; }
    }

    public class CurrentAssembly
    {
        public string SoftwareName { get; set; }
        public string CurrentVersion { get; set; }
        public string LID { get; set; }
    }

    public class Result
    {
        public bool IsQuarantined { get; set; }
    }

    public class SoftwareResponse
    {
        public string SoftwareName { get; set; }
        public string CurrentVersion { get; set; }
        public string SoftwareHash { get; set; }
        public string DownloadUrl { get; set; }
    }
}
