/*
 * Manages the updater's folders on disk. It lists the location subfolders, loads their assembly
 * XML and computer id, downloads installers and checks their SHA-1 hashes, copies folder trees for
 * backup and restore, and looks for files held open elsewhere. UpdateHelper calls DownloadUpdates
 * first, then CopyFolder, and finally the delete methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Britetec.Utilities
{
    public static class FileHelper
    {
        #region Public Methods

        public static List<string> GetLocationIds()
        {
            if (!Directory.Exists(Strings.UpdaterDirectory)) return new List<string>();

            // A subfolder counts as a location only when it holds a Computer.txt, and its folder
            // name is the location id.
            var directories = Directory.GetDirectories(Strings.UpdaterDirectory)
                .Where(directory => File.Exists($"{Strings.UpdaterDirectory}{Path.GetFileName(directory)}\\Computer.txt")).ToList();

            return directories.Select(d => Path.GetFileName(d)).ToList();
        }

        public static List<BritetecAssembly> GetAssemblies(string locationId)
        {
            var path = $"{Strings.UpdaterDirectory}\\{locationId}";

            if (!Directory.Exists(path)) return new List<BritetecAssembly>();

            // Each .xml file in the location folder is parsed as one assembly. A file that isn't
            // valid XML makes the parse throw out of this method.
            var files = Directory.GetFiles(path, "*.xml");
            var assemblies = new List<BritetecAssembly>();

            foreach (var file in files)
            {
                assemblies.Add(new BritetecAssembly(File.ReadAllText(file)));
            }

            return assemblies;
        }

        public static string GetComputerId(string locationId)
        {
            var file = $"{Strings.UpdaterDirectory}{locationId}\\Computer.txt";

            // Surrounding whitespace, such as a trailing newline, is trimmed, and a missing file
            // gives an empty id.
            return !File.Exists(file) ? string.Empty : File.ReadAllText(file).Trim();
        }
        #endregion
        
        #region Download, Rename, and Install

        /// <summary>
        /// A file with a mismatched hash is deleted at once, so a later UpdatesAlreadyDownloaded
        /// call finds it missing.
        /// </summary>
        private static bool CheckFileHash(string softwareHash, string file)
        {
            var fileHash = Cipher.GenerateSha1ForFile(file);
            if (softwareHash.Equals(fileHash)) return true;

            Log.WriteLog($"--- INVALID HASH SIGNATURE --- File {file} has invalid hash signature...Deleting file.");
            File.Delete(file);
            return false;
        }

        private static string GetDownloadPath(string downloadUrl)
        {
            // The local name is the text after the last slash, so .../setup.exe gives setup.exe.
            // An empty, dot or invalid name returns null, which keeps the path a single file name
            // inside the downloads folder.
            var fileName = downloadUrl.Split('/').Last();
            if (fileName.Length == 0 || fileName == "." || fileName == ".."
                || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }

            return $"{Strings.DownloadFolder}{fileName}";
        }

        public static void DownloadUpdates(IList<SoftwareUpdate> updates)
        {
            // The folder is wiped first so only this batch remains, because RunUpdates later
            // installs every file it finds there.
            DeleteDownloadsFolder();

            Directory.CreateDirectory(Strings.DownloadFolder);
            using (var client = new WebClient())
            {
                foreach (var update in updates.Where(update => !string.IsNullOrWhiteSpace(update.DownloadUrl)))
                {
                    var localPath = GetDownloadPath(update.DownloadUrl);
                    if (localPath == null)
                    {
                        throw new InvalidDataException($"Download URL {update.DownloadUrl} does not end in a valid file name.");
                    }
                    client.DownloadFile(update.DownloadUrl, localPath);
                    CheckFileHash(update.SoftwareHash, localPath);
                }
            }
        }

        public static bool UpdatesAlreadyDownloaded(IList<SoftwareUpdate> updates)
        {
            var downloadsSuccessful = true;

            // Every update with a URL is checked even after one fails, so each bad file is deleted
            // and logged.
            foreach (var update in updates.Where(u => !string.IsNullOrWhiteSpace(u.DownloadUrl)))
            {
                var localPath = GetDownloadPath(update.DownloadUrl);

                if (localPath == null || !File.Exists(localPath))
                {
                    downloadsSuccessful = false;
                    continue;
                }

                if (CheckFileHash(update.SoftwareHash, localPath))
                {
                    continue;
                }

                downloadsSuccessful = false;
            }

            return downloadsSuccessful;
        }

        public static bool DownloadsExist()
        {
            return Directory.Exists(Strings.DownloadFolder) && Directory.GetFiles(Strings.DownloadFolder).Any();
        }

        public static void DeleteDownloadsFolder()
        {
            if (Directory.Exists(Strings.DownloadFolder)) Directory.Delete(Strings.DownloadFolder, true);
        }

        public static void DeleteBackupFolder()
        {
            if (Directory.Exists(Strings.BackupDirectory)) Directory.Delete(Strings.BackupDirectory, true);
        }

        public static void CopyFolder(string source, string destination)
        {
            if (!Directory.Exists(source)) return;

            if (Directory.Exists(destination))
            {
                Directory.Delete(destination, true);
                // The pause gives the file system time to finish removing the old tree before the
                // folder is recreated.
                Thread.Sleep(2000);
            }

            Directory.CreateDirectory(destination);
            
            var files = Directory.GetFiles(source);
            foreach (var file in files)
            {
                // Existing files are overwritten, and subfolders are then copied recursively, so
                // the call replaces the whole destination tree.
                File.Copy(file, destination + @"\" + new FileInfo(file).Name, true);
            }

            var sourceDirectories = Directory.GetDirectories(source);

            foreach (var directory in sourceDirectories)
            {
                CopyFolder(directory, Path.Combine(destination, new DirectoryInfo(directory).Name));
            }
        }

        #endregion
        #region - File Locked Check -

        public static bool CheckForLockedFiles(string location)
        {
            // Returns true at the first locked file, checking this folder's files before recursing
            // into its subfolders.
            return Directory.GetFiles(location).Any(IsFileLocked)
                || Directory.GetDirectories(location).Any(CheckForLockedFiles);
        }

        public static bool IsFileLocked(string file)
        {
            FileStream stream = null;
            try
            {
                // Opening for read-write with no sharing throws IOException while another process
                // holds the file. The stream is closed in finally so the check itself leaves no
                // lock behind.
                stream = new FileInfo(file).Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                Log.WriteLog($"Locked file found - {file}");
                return true;
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            return false;
        }

        #endregion
        
    }
}
