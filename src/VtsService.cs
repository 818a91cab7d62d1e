/*
 * Static helpers that build transaction logs from local system information and the updater
 * settings, post them, or query software and computer details through a VtsTools client created
 * for each computer id. ReportSystemVersion resolves a computer id for each location id and posts
 * one log per id. ReportAssemblies then attaches assembly versions to a posted log by its
 * TransactionLogId. Error handling differs from method to method: some log the failure and return
 * null, while others let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SystemInformation;
using VTS.Client;
using VTS.Client.DTOs;

namespace Britetec.Utilities
{
    public class VtsService
    {
        /// <summary>
        /// Provides the bulk of system info.
        /// </summary>
        /// <param name="lids">The lids.</param>
        public static Dictionary<string, TransactionLog> ReportSystemVersion(IEnumerable<string> lids)
        {
            var resultDic = new Dictionary<string, TransactionLog>();
            // System information is gathered once and reused for every location id.
            SysInfo sysInfo = new Utils().GetSysInfo();
            foreach (var lid in lids)
            {
                var computerId = FileHelper.GetComputerId(lid);
                // Location ids with no resolvable computer id are skipped and get no entry in the
                // result.
                if (string.IsNullOrWhiteSpace(computerId))
                {
                    continue;
                }
                // A new UpdaterSettings is constructed for each id, which rereads the settings
                // file and may rewrite it with defaults.
                UpdaterSettings newSettings = new UpdaterSettings();
                var newTransactionLog = new TransactionLog()
                {
                    ComputerId = computerId,
                    AutoupdateDisabled = !newSettings.Settings.AutoUpdate,
                    CreatedOn = DateTime.Now,
                    TotalPhysicalMemory = sysInfo.TotalPhysicalMemory,
                    ServicePack = sysInfo.ServicePack,
                    OSVersion = sysInfo.OSVersion,
                    OSPlatform = sysInfo.OSPlatform,
                    OSFullName = sysInfo.OSFullName,
                    Name = sysInfo.Name,
                    AvailablePhysicalMemory = sysInfo.AvailablePhysicalMemory,
                };
                var vtsTools = new VtsTools(computerId);
                try
                {
                    var transactionLog = vtsTools.PostTransactionLog(newTransactionLog);
                    // If a location id appears more than once in the input, later posts replace
                    // earlier ones, so the dictionary keeps the last log posted for each id.
                    if (!resultDic.ContainsKey(lid))
                    {
                        resultDic.Add(lid, transactionLog);
                    }
                    else
                    {
                        resultDic[lid] = transactionLog;
                    }
                }
                catch (Exception e)
                {
                    // A failed post is logged and that id is left out of the result, and the loop
                    // moves on to the next id.
                    Log.WriteLog(string.Format("Exception in VtsService.ReportSystemVersion - {0}", e));
                }

            }
            return resultDic;
        }

        /// <summary>
        /// Reports the assemblies.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="locationId">The location id.</param>
        /// <param name="currentAssemblies">The current assemblies.</param>
        public static Result ReportAssemblies(TransactionLog log, string locationId, List<BritetecAssembly> currentAssemblies)
        {
            // The projection is deferred until ToList below, and every record is tagged with the
            // same location id.
            var assemblies = currentAssemblies.Select(c => new CurrentAssembly
            {
                CurrentVersion = c.CurrentVersion,

                LID = locationId,
                SoftwareName = c.Name,
            });

            var vtsTools = new VtsTools(log.ComputerId);
            // Records are linked to the log through its TransactionLogId, so the log passed in
            // must be one the server already returned, as ReportSystemVersion and
            // GetTransactionLog provide.
            return vtsTools.PostAssemblyLogDetails(assemblies.ToList(), log.TransactionLogId);
        }

        /// <summary>
        /// Gets the transaction log.
        /// </summary>
        public static TransactionLog GetTransactionLog(string computerId)
        {
            // Builds the same log contents as ReportSystemVersion, but for a single computer id
            // that is already known.
            UpdaterSettings newSettings = new UpdaterSettings();
            SysInfo sysInfo = new Utils().GetSysInfo();
            var newTransactionLog = new TransactionLog()
            {
                ComputerId = computerId,
                AutoupdateDisabled = !newSettings.Settings.AutoUpdate,
                CreatedOn = DateTime.Now,
                TotalPhysicalMemory = sysInfo.TotalPhysicalMemory,
                ServicePack = sysInfo.ServicePack,
                OSVersion = sysInfo.OSVersion,
                OSPlatform = sysInfo.OSPlatform,
                OSFullName = sysInfo.OSFullName,
                Name = sysInfo.Name,
                AvailablePhysicalMemory = sysInfo.AvailablePhysicalMemory,
            };
            var vtsTools = new VtsTools(computerId);
            try
            {
                return vtsTools.PostTransactionLog(newTransactionLog);
            }
            catch (ServiceStack.WebServiceException e)
            {
               // Only web service exceptions are turned into null here, and any other exception
               // from the post reaches the caller.
               Log.Instance.WriteLog(e, Verbosity.Error);
               return null;
            }
        }

        /// <summary>
        /// get all approved software for location by computerid
        /// </summary>
        /// <param name="computerId"></param>
        public static IList<SoftwareResponse> GetSoftwareForComputer(string computerId)
        {
            VtsTools vts = new VtsTools(computerId);
            // Exceptions from the client are not caught here and reach the caller.
            return vts.GetSoftwareForComputer(computerId);
        }

        /// <summary>
        /// Gets the computer details
        /// </summary>
        /// <param name="computerId"></param>
        public static Computer GetComputer(string computerId)
        {
            try
            {
                VtsTools vts = new VtsTools(computerId);
                return vts.GetComputer(computerId);
            }
            catch (Exception e)
            {
                // Any failure, including in constructing the client, is logged and reported as
                // null.
                Log.Instance.WriteLog(e, Verbosity.Error);
                return null;
            }
        }
    }
}
