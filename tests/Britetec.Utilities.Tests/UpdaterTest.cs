/*
 * Gives every updater test the same fixture: a per-test temporary folder, no settings file, the
 * VTS_DATA variable pointing into that folder, and the bus messages recorded as text. Helpers
 * write location folders, assembly records, the server data file and the framework Release value,
 * and Dispose removes or restores each of them. Parallel runs are switched off because all of this
 * lives in shared places: the updater directory, the log, the registry, an environment variable
 * and the static message list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Messaging;
using Messaging.Messages;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.Utilities.Tests
{
    /// <summary>
    /// Lays out what a test needs in the updater folder, the registry and the VTS data file, sees the messages sent,
    /// and clears what it wrote when the test ends.
    /// </summary>
    public abstract class UpdaterTest : IDisposable
    {
        /// <summary>
        /// SetRelease writes the Release value under this key, and the tests show that value
        /// decides Prerequisites.GetFrameworkVersion.
        /// </summary>
        private const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        /// <summary>
        /// Static because the bus handlers are subscribed once per process; each test instance
        /// clears it in its constructor.
        /// </summary>
        protected static readonly List<string> Messages = new List<string>();
        protected readonly string SettingsPath = Strings.UpdaterDirectory + Strings.SettingsFile;
        /// <summary>
        /// A fresh Guid per test instance, so no two tests share a temporary folder.
        /// </summary>
        protected readonly string Temp = Path.Combine(Path.GetTempPath(), "britetec-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Location folders this test created, deleted in Dispose.
        /// </summary>
        private readonly List<string> _locations = new List<string>();
        /// <summary>
        /// Null when no settings file existed before the test, in which case Dispose deletes
        /// whatever the test left.
        /// </summary>
        private readonly string _oldSettings;
        /// <summary>
        /// Set only by SetRelease, so Dispose deletes the registry key only after a test that wrote
        /// it.
        /// </summary>
        private bool _releaseSet;

        /// <summary>
        /// Subscribe adds a handler on every call, so subscribing here instead of in the instance
        /// constructor keeps each message from being recorded once per test run so far. The
        /// prefixes let asserts tell a show, balloon or error message apart.
        /// </summary>
        static UpdaterTest()
        {
            MessageBus.Subscribe<ShowMessage>(m => Messages.Add("Show: " + m.Message));
            MessageBus.Subscribe<BalloonMessage>(m => Messages.Add("Balloon: " + m.Message));
            MessageBus.Subscribe<ErrorMessage>(m => Messages.Add("Error: " + m.Error));
        }

        protected UpdaterTest()
        {
            // Tests compare against the exact list, so messages from earlier tests must not
            // remain.
            Messages.Clear();
            Directory.CreateDirectory(Temp);
            Directory.CreateDirectory(Strings.UpdaterDirectory);
            // The current settings are kept for Dispose and the file removed, so every test starts
            // from defaults unless it writes its own.
            _oldSettings = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath) : null;
            File.Delete(SettingsPath);
            // Each test gets its own server data file path, and VtsTools reads the file on every
            // call.
            Environment.SetEnvironmentVariable("VTS_DATA", Path.Combine(Temp, "vts.json"));
        }

        protected void AddLocation(string lid, string computerId, params string[] assemblyRecords)
        {
            // Strings.UpdaterDirectory is joined by plain concatenation, so it must end with a
            // separator for the folder to sit inside it.
            var folder = Strings.UpdaterDirectory + lid;
            _locations.Add(folder);
            Directory.CreateDirectory(folder);
            // A null computerId leaves out Computer.txt, which makes the folder not count as a
            // location.
            if (computerId != null) File.WriteAllText(folder + "\\Computer.txt", computerId);
            // Records are written as 0.xml, 1.xml and so on, in the order given.
            for (var i = 0; i < assemblyRecords.Length; i++) File.WriteAllText($"{folder}\\{i}.xml", assemblyRecords[i]);
        }

        /// <summary>
        /// No lastUpdate element is written, so parsed records fall back to the default time.
        /// </summary>
        protected static string Record(string name, string version, string location = "") =>
            $"<Assembly><name>{name}</name><currentVersion>{version}</currentVersion><location>{location}</location></Assembly>";

        /// <summary>Writes the VTS data file, with ' for ".</summary>
        protected void Server(string json) => File.WriteAllText(Environment.GetEnvironmentVariable("VTS_DATA"), json.Replace('\'', '"'));

        protected void SetRelease(int release)
        {
            _releaseSet = true;
            // CreateSubKey opens the key or creates it, so the value is set whether or not the
            // machine already had it.
            using (var key = Registry.LocalMachine.CreateSubKey(NdpKey)) key.SetValue("Release", release);
        }

        /// <summary>
        /// Every file in the log folder is concatenated, each opened with FileShare.ReadWrite so it
        /// can be read while the logger still holds it open for writing.
        /// </summary>
        protected static string LogText() => string.Concat(Directory.GetFiles(Strings.LogPath).Select(f =>
        {
            using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return reader.ReadToEnd();
        }));

        public void Dispose()
        {
            // The shared download and backup folders are removed too, so leftovers from one test
            // never satisfy another's DownloadsExist check.
            foreach (var folder in _locations.Concat(new[] { Temp, Strings.DownloadFolder, Strings.BackupDirectory }))
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            if (_oldSettings == null) File.Delete(SettingsPath);
            else File.WriteAllText(SettingsPath, _oldSettings);
            // Passing false keeps a key that is already gone from throwing.
            if (_releaseSet) Registry.LocalMachine.DeleteSubKeyTree(NdpKey, false);
        }
    }
}
