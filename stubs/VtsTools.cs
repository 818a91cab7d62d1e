// Stand-in for the VTS update server and its client (VTS.Client), which can't be had here. The server's records
// are read from the JSON file that the environment variable VTS_DATA names:
// {"Computers":[{"ComputerId":"PC-1","LocationId":"LID1","Frozen":false}], "Quarantined":["PC-2"],
//  "Software":{"LID1":[{"SoftwareName":"MivoNo","CurrentVersion":"2.0","SoftwareHash":"...","DownloadUrl":"file:///..."}]}}
// What is posted is kept in memory; what the server would answer 404 to throws WebServiceException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using ServiceStack;
using VTS.Client.DTOs;

namespace VTS.Client
{
    public class VtsTools
    {
        private class ServerData
        {
            public List<Computer> Computers { get; set; }
            public List<string> Quarantined { get; set; }
            public Dictionary<string, List<SoftwareResponse>> Software { get; set; }
        }

        private static readonly List<TransactionLog> TransactionLogs = new List<TransactionLog>();
        /// <summary>The assemblies the server received, by transaction log id.</summary>
        public static readonly Dictionary<int, List<CurrentAssembly>> AssemblyLogDetails = new Dictionary<int, List<CurrentAssembly>>();

        public VtsTools(string computerId)
        {
        }

        private static ServerData Load()
        {
            return new JavaScriptSerializer().Deserialize<ServerData>(File.ReadAllText(Environment.GetEnvironmentVariable("VTS_DATA")));
        }

        private static Computer FindComputer(ServerData data, string computerId)
        {
            var computer = data.Computers.FirstOrDefault(c => c.ComputerId == computerId);
            if (computer == null) throw new WebServiceException($"Computer {computerId} not found.");
            return computer;
        }

        public Computer GetComputer(string computerId)
        {
            return FindComputer(Load(), computerId);
        }

        public List<SoftwareResponse> GetSoftwareForComputer(string computerId)
        {
            var data = Load();
            List<SoftwareResponse> software = null;
            data.Software?.TryGetValue(FindComputer(data, computerId).LocationId, out software);
            return software ?? new List<SoftwareResponse>();
        }

        public TransactionLog PostTransactionLog(TransactionLog log)
        {
            FindComputer(Load(), log.ComputerId);
            TransactionLogs.Add(log);
            log.TransactionLogId = TransactionLogs.Count;
            return log;
        }

        public Result PostAssemblyLogDetails(List<CurrentAssembly> assemblies, int transactionLogId)
        {
            var log = TransactionLogs.FirstOrDefault(l => l.TransactionLogId == transactionLogId);
            if (log == null) throw new WebServiceException($"Transaction log {transactionLogId} not found.");
            AssemblyLogDetails[transactionLogId] = assemblies;
            var quarantined = Load().Quarantined ?? new List<string>();
            return new Result { IsQuarantined = quarantined.Contains(log.ComputerId) };
        }
    }
}
