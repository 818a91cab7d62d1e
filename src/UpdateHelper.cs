/*
 * Runs one update cycle for a location. CheckForUpdates looks up the location's computer, reports
 * its installed assemblies to the service and returns the pending updates, or returns null, in
 * some cases after a user message. RunUpdates downloads the installers, stops the target programs
 * and the updater process, backs up each target folder and runs each installer in turn. If an
 * installer exits with a nonzero code, it copies every backup made so far back over its folder. It
 * then clears the backup folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Messaging;
using Messaging.Messages;
using VTS.Client.DTOs;

namespace Britetec.Utilities
{
    public static class UpdateHelper
    {
        public static IList<SoftwareUpdate> CheckForUpdates(string locationId, List<BritetecAssembly> currentAssemblies)
        {
            var computerId = FileHelper.GetComputerId(locationId);
            var computer = VtsService.GetComputer(computerId);

            // A frozen computer stops here, so SoftwareUpdate's frozen branch is not reached
            // through this path.
            if (ComputerHelper.IsFrozen(computer))
            {
                MessageBus.Send(new ShowMessage() { Message = $"Computer {computerId} is frozen." });
                Log.WriteLog($"Computer {computerId} is frozen");
                return null;
            }

            try
            {
                var transactionLog = VtsService.GetTransactionLog(computer.ComputerId);
                // Assemblies are reported even when updates are found, and a quarantined result
                // discards the update list.
                var softwareUpdates = SoftwareUpdate.CheckForUpdates(computer, currentAssemblies);
                var result = VtsService.ReportAssemblies(transactionLog, computer.LocationId, currentAssemblies);

                if (result == null) return null;

                if (result.IsQuarantined)
                {
                    MessageBus.Send(new ErrorMessage() { Error = "Computer is in Group 10" });
                    return null;
                }

                if (softwareUpdates != null && softwareUpdates.Count > 0) return softwareUpdates;
                MessageBus.Send(new BalloonMessage() { Message = Strings.NoUpdatesFound });
                return null;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLog(ex, Verbosity.Error);
                return null;
            }
        }

        public static void RunUpdates(IList<SoftwareUpdate> updates)
        {
            FileHelper.DownloadUpdates(updates);

            Log.WriteLog("Updates downloaded.");

            MessageBus.Send(new BalloonMessage() { Message = "Beginning update process." });

            var frameworkVersion = Prerequisites.GetFrameworkVersion();

            // Unknown, meaning the framework key was not found, does not stop the update; only
            // NotFourFive does.
            if (frameworkVersion == FrameworkVersion.NotFourFive)
            {
                Log.WriteLog(string.Format("Unable to update, unsupported .NET Framework version: {0}", frameworkVersion));
                MessageBus.Send(new BalloonMessage() { Message = "Unable to update." });
                FileHelper.DeleteDownloadsFolder();
                return;
            }

            // Each target program is found by a process name equal to its software name, and only
            // the first matching process is killed.
            foreach (var softwareUpdate in updates)
            {
                var localMivoNoProcess = Process.GetProcessesByName(softwareUpdate.Software)
                    .FirstOrDefault();

                if (localMivoNoProcess == null) continue;

                Log.WriteLog($"Stopping running process - {softwareUpdate.Software}");
                localMivoNoProcess.Kill();
                localMivoNoProcess.WaitForExit();
            }

            var localUpdater = Process.GetProcessesByName("MivoNoUpdater2").FirstOrDefault();

            if (localUpdater != null)
            {
                localUpdater.Kill();
                localUpdater.WaitForExit();
            }

            var success = true;
            var assembliesUpdatedToBackup = new Dictionary<string, string>();

            var files = Directory.GetFiles(Strings.DownloadFolder);

            foreach(var file in files)
            {
                // A file is matched to its update by the last URL segment, the same rule
                // GetDownloadPath used to name the file.
                var update = updates.FirstOrDefault(u => u.DownloadUrl.Split('/').Last().Equals(Path.GetFileName(file)));

                if (update == null)
                {
                    Log.WriteLog($"Unable to match update with file {file}");
                    continue;
                }

                // For software whose name contains eiserver, a locked file under its folder skips
                // that update without marking failure.
                if (update.Software.ToLower().Contains("eiserver"))
                {
                    if (FileHelper.CheckForLockedFiles(update.AssemblyToUpdate.Location))
                    {
                        MessageBus.Send(new BalloonMessage { Message = $"Unable to update {update.Software} - Locked file found." });
                        Thread.Sleep(2000);
                        continue;
                    }
                }

                // Updater packages are downloaded but never run here.
                if (update.Software.ToLower().Contains("updater")) continue;

                MessageBus.Send(new BalloonMessage { Message = $"Updating {update.Software}" });

                // Recorded before the backup so a rollback covers every update that was started;
                // Add throws if two files map to the same software name.
                assembliesUpdatedToBackup.Add(update.Software, update.AssemblyToUpdate.Location);

                FileHelper.CopyFolder(update.AssemblyToUpdate.Location, Strings.BackupDirectory + update.Software);

                
                // The downloaded file is started directly and awaited. Exit code 0 moves on to the
                // next file, and any other code stops the loop.
                var process = Process.Start(file);
                process.WaitForExit();
                

                if (process.ExitCode == 0) continue;

                success = false;
                Log.WriteLog(string.Format("Process {0} did not finish correctly. All updates rolling back.", file));
                break;
            }

            if (!success)
            {
                // Each backup folder is copied back over its install location, and CopyFolder
                // first deletes the current contents there.
                foreach (var assembly in assembliesUpdatedToBackup)
                {
                    FileHelper.CopyFolder(Strings.BackupDirectory + assembly.Key, assembly.Value);
                }

                // On failure the downloads folder is left in place; only the backup folder is
                // removed.
                FileHelper.DeleteBackupFolder();
                MessageBus.Send(new BalloonMessage() { Message = "Update failed." });
                return;
            }

            Log.WriteLog("Deleting downloaded files.");
            FileHelper.DeleteDownloadsFolder();
            Log.WriteLog("Deleting backup folders.");
            FileHelper.DeleteBackupFolder();

            MessageBus.Send(new BalloonMessage() { Message = "Update process completed." });
        }
    }
}
