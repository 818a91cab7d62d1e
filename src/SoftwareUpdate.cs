/*
 * Pairs an installed assembly with the server's record for the same software to describe one
 * update: its current and next version, expected hash and installer URL. GetUpdateList matches
 * assemblies to responses by name, ignoring case, and keeps those whose versions differ.
 * CheckForUpdates instead builds a no-change list when the computer is frozen.
 */
using System.Collections.Generic;
using System.Linq;
using VTS.Client.DTOs;

namespace Britetec.Utilities
{
    public class SoftwareUpdate
    {
        public BritetecAssembly AssemblyToUpdate { get; set; }

        public string Software { get; set; }

        public string CurrentVersion { get; set; }

        public string NextVersion { get; set; }

        /// <summary>
        /// Versions are compared ignoring case, so 1.2a and 1.2A need no update; a null version
        /// throws here.
        /// </summary>
        public bool NeedsUpdate { get { return !NextVersion.ToUpper().Equals(CurrentVersion.ToUpper()); } }

        public string SoftwareHash { get; set; }

        public string DownloadUrl { get; set; }

        public SoftwareUpdate()
        {
            
        }

        public SoftwareUpdate(BritetecAssembly assembly, SoftwareResponse softwareResponse)
        {
            AssemblyToUpdate = assembly;

            Software = assembly.Name;
            // NextVersion takes the server's current version, while CurrentVersion stays the
            // installed one.
            NextVersion = softwareResponse.CurrentVersion;
            SoftwareHash = softwareResponse.SoftwareHash;
            DownloadUrl = softwareResponse.DownloadUrl;
            CurrentVersion = assembly.CurrentVersion;
        }

        public static List<SoftwareUpdate> GetUpdateList(IList<BritetecAssembly> assemblies, IList<SoftwareResponse> softwareResponses)
        {
            var updates = new List<SoftwareUpdate>();

            // No assemblies gives null, but no server responses gives an empty list, so callers
            // can tell the two cases apart.
            if (assemblies == null || assemblies.Count == 0)
            {
                return null;
            }

            if (softwareResponses == null || softwareResponses.Count == 0)
            {
                return new List<SoftwareUpdate>();
            }

            var softwareName = "";
            try
            {
                foreach (var assembly in assemblies)
                {
                    // The first response with a matching name wins, and assemblies with no match
                    // are skipped.
                    var softwareResponse = softwareResponses.FirstOrDefault(r => r.SoftwareName.ToUpper().Equals(assembly.Name.ToUpper()));

                    if (softwareResponse == null) continue;

                    // Tracked so the log line names the assembly that was being processed when an
                    // exception was thrown; the exception is still rethrown.
                    softwareName = assembly.Name;
                    var softwareUpdate = new SoftwareUpdate(assembly, softwareResponse);

                    if (!softwareUpdate.CurrentVersion.ToLower().Equals(softwareUpdate.NextVersion.ToLower()))
                        updates.Add(softwareUpdate);
                }
            }
            catch (System.Exception e)
            {
                Log.WriteLog("Update List Error on " + softwareName + ": " + e.Message);
                throw;
            }
            return updates;
        }

        public static IList<SoftwareUpdate> CheckForUpdates(Computer computer, List<BritetecAssembly> currentAssemblies)
        {
            if (computer == null) return new List<SoftwareUpdate>();
            var log = VtsService.GetTransactionLog(computer.ComputerId);

            // Without a transaction log the result is null, not an empty list.
            if (log == null)
            {
                return null;
            }

            IList<SoftwareUpdate> softwareUpdates;

            if (computer.Frozen)
            {
                // A frozen computer gets one entry per assembly whose next version equals its
                // current one, so NeedsUpdate is false for every entry; the assembly location
                // stands in the URL field.
                softwareUpdates = currentAssemblies.Select(
                    x => 
                    new SoftwareUpdate()
                    {
                        CurrentVersion = x.CurrentVersion,
                        NextVersion = x.CurrentVersion,               
                        Software = x.Name,
                        DownloadUrl = x.Location
                    }).ToList();
            }
            else
            {
                var softwareResponses = VtsService.GetSoftwareForComputer(computer.ComputerId);
                softwareUpdates = SoftwareUpdate.GetUpdateList(currentAssemblies, softwareResponses);
            }

            return softwareUpdates;
        }
    }

   
}
