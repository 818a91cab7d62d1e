/*
 * Runs the download and install path end to end with real installers: each test compiles a tiny
 * executable that writes 2.0 into a location folder holding 1.0 and exits with a chosen code,
 * turns it into an update list, then calls FileHelper or UpdateHelper. The version file's final
 * text shows whether the installer ran and whether a failure was rolled back, and the last bus
 * message shows how the run ended. Downloads and backups go to shared folders that UpdaterTest
 * deletes after each test.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using VTS.Client.DTOs;
using Xunit;

namespace Britetec.Utilities.Tests
{
    public class UpdateTests : UpdaterTest
    {
        /// <summary>
        /// A location of the software holding version.txt at 1.0, and the update to an installer that writes 2.0
        /// there and exits with exitCode.
        /// </summary>
        private List<SoftwareUpdate> Update(string software, int exitCode, out string versionFile, string hash = null)
        {
            // Each software name gets its own location and installer under the per-test temporary
            // folder.
            var location = Path.Combine(Temp, software + "Location");
            versionFile = Path.Combine(location, "version.txt");
            Directory.CreateDirectory(location);
            File.WriteAllText(versionFile, "1.0");
            var setup = Path.Combine(Temp, software + "Setup.exe");
            // GenerateExecutable makes a runnable .exe whose Main overwrites the version file and
            // returns exitCode; the Assert after it stops the test at once if compilation failed.
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = setup },
                $"class Setup {{ static int Main() {{ System.IO.File.WriteAllText(@\"{versionFile}\", \"2.0\"); return {exitCode}; }} }}");
            Assert.False(compiled.Errors.HasErrors);
            // The download URL is the file URI of the compiled installer, and the hash defaults to
            // that file's own SHA-1 so validation passes; passing another hash makes the download
            // look corrupt.
            var response = new SoftwareResponse { SoftwareName = software, CurrentVersion = "2.0", DownloadUrl = new Uri(setup).AbsoluteUri,
                SoftwareHash = hash ?? Cipher.GenerateSha1ForFile(setup) };
            // One local record at 1.0 against one response at 2.0 yields a single update for that
            // software.
            return SoftwareUpdate.GetUpdateList(new List<BritetecAssembly> { new BritetecAssembly(Record(software, "1.0", location)) },
                new List<SoftwareResponse> { response });
        }

        [Fact]
        public void DownloadUpdatesFetchesEachInstaller()
        {
            var updates = Update("MivoNo", 0, out _);

            FileHelper.DownloadUpdates(updates);

            // The installer is expected in the download folder under the file name taken from the
            // URL.
            Assert.True(File.Exists(Strings.DownloadFolder + "MivoNoSetup.exe"));
            Assert.True(FileHelper.UpdatesAlreadyDownloaded(updates));
            Assert.True(FileHelper.DownloadsExist());
            FileHelper.DeleteDownloadsFolder();
            Assert.False(FileHelper.DownloadsExist());
        }

        [Fact]
        public void InstallerWithTheWrongHashIsDeletedAndLogged()
        {
            // The expected hash is that of the text "other", so the downloaded installer cannot
            // match it.
            var updates = Update("MivoNo", 0, out _, Cipher.GenerateSha1("other"));

            FileHelper.DownloadUpdates(updates);

            // The mismatched file is deleted, so nothing counts as downloaded and the failure
            // shows only in the log.
            Assert.False(FileHelper.DownloadsExist());
            Assert.False(FileHelper.UpdatesAlreadyDownloaded(updates));
            Assert.Contains("MivoNoSetup.exe has invalid hash signature", LogText());
        }

        [Fact]
        public void RunUpdatesStopsTheSoftwareAndRunsEachInstaller()
        {
            var updates = Update("MivoNoRun", 0, out var versionFile);
            // A copy of sleep named after the software runs for 60 seconds, giving RunUpdates a
            // process by that name to stop before installing; HasExited then shows it was stopped
            // rather than left to finish.
            File.Copy("/bin/sleep", Path.Combine(Temp, "MivoNoRun"));
            var running = Process.Start(Path.Combine(Temp, "MivoNoRun"), "60");

            UpdateHelper.RunUpdates(updates);

            Assert.True(running.HasExited);
            Assert.Equal("2.0", File.ReadAllText(versionFile));
            // After a successful run both the downloads and the backup of the location are
            // expected to be gone.
            Assert.False(FileHelper.DownloadsExist() || Directory.Exists(Strings.BackupDirectory));
            Assert.Equal("Balloon: Update process completed.", Messages.Last());
        }

        [Fact]
        public void FailedInstallerRollsTheLocationBack()
        {
            // Exit code 1 marks the installer as failed even though it has already written 2.0.
            var updates = Update("MivoNo", 1, out var versionFile);

            UpdateHelper.RunUpdates(updates);

            // Reading 1.0 again means RunUpdates restored the location from its backup, and the
            // backup folder is removed afterwards.
            Assert.Equal("1.0", File.ReadAllText(versionFile));
            Assert.False(Directory.Exists(Strings.BackupDirectory));
            Assert.Equal("Balloon: Update failed.", Messages.Last());
        }

        [Fact]
        public void EiserverWithALockedFileIsSkipped()
        {
            var updates = Update("EIServer", 0, out var versionFile);

            // FileShare.None holds an exclusive lock on a file in the location while RunUpdates
            // runs, so the locked-file check finds it; the lock ends with the using block, before
            // the asserts.
            using (new FileStream(versionFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                UpdateHelper.RunUpdates(updates);

            Assert.Equal("1.0", File.ReadAllText(versionFile));
            // Contains rather than Last, since other messages may follow the skip.
            Assert.Contains("Balloon: Unable to update EIServer - Locked file found.", Messages);
            // With the stream closed, the same folder no longer reports a locked file.
            Assert.False(FileHelper.CheckForLockedFiles(Temp));
        }

        [Fact]
        public void FrameworkBelowFourFiveStopsTheRun()
        {
            var updates = Update("MivoNo", 0, out var versionFile);
            // 378388 maps to NotFourFive in LibraryTests, so the prerequisite check is expected to
            // stop the run before anything is downloaded.
            SetRelease(378388);

            UpdateHelper.RunUpdates(updates);

            Assert.Equal("1.0", File.ReadAllText(versionFile));
            Assert.False(FileHelper.DownloadsExist());
            Assert.Equal("Balloon: Unable to update.", Messages.Last());
        }
    }
}
