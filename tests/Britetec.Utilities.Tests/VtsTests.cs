/*
 * Tests VtsService, ComputerHelper, SoftwareUpdate and UpdateHelper against the server data the
 * constructor writes: three computers at LID1, one ordinary, one frozen and one quarantined, and
 * two approved programs for that location. Server names and versions differ from the local records
 * only in letter case, which lets the tests show that such differences do not count as updates.
 * Server failures are expected to be logged and turned into null or empty results, and
 * UpdateHelper is expected to send one message saying why nothing is updated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VTS.Client;
using VTS.Client.DTOs;
using Xunit;

namespace Britetec.Utilities.Tests
{
    public class VtsTests : UpdaterTest
    {
        public VtsTests()
        {
            // PC-1 is ordinary, PC-F frozen and PC-Q on the quarantined list; the approved names
            // differ in case from the local ones, and the second approved version is 3.1B against
            // the local 3.1b.
            Server(@"{'Computers':[{'ComputerId':'PC-1','LocationId':'LID1','Frozen':false},
                {'ComputerId':'PC-F','LocationId':'LID1','Frozen':true},{'ComputerId':'PC-Q','LocationId':'LID1','Frozen':false}],
                'Quarantined':['PC-Q'],
                'Software':{'LID1':[{'SoftwareName':'MIVONO','CurrentVersion':'2.0','SoftwareHash':'AB12','DownloadUrl':'file:///setup/MivoNoSetup.exe'},
                    {'SoftwareName':'eiserver','CurrentVersion':'3.1B','SoftwareHash':'CD34','DownloadUrl':'file:///setup/EIServerSetup.exe'}]}}");
        }

        /// <summary>
        /// Three local records: only the first one's version varies, the second matches its
        /// approved version apart from case, and the third has no approved entry.
        /// </summary>
        private static List<BritetecAssembly> Assemblies(string mivoNoVersion) => new List<BritetecAssembly>
        {
            new BritetecAssembly(Record("MivoNo", mivoNoVersion)), new BritetecAssembly(Record("EIServer", "3.1b")),
            new BritetecAssembly(Record("Other", "1.0"))
        };

        [Fact]
        public void ReportSystemVersionPostsATransactionLogPerLid()
        {
            // AutoUpdate false in the settings file is expected to show up as AutoupdateDisabled
            // true in the posted log.
            File.WriteAllText(SettingsPath, "{\"AutoUpdate\":false}");
            AddLocation("TestLid1", "PC-1");

            // The result is keyed by location id.
            var log = VtsService.ReportSystemVersion(new[] { "TestLid1" })["TestLid1"];

            Assert.Equal(("PC-1", true, Environment.MachineName), (log.ComputerId, log.AutoupdateDisabled, log.Name));
            // VtsTools numbers logs by the count posted so far, starting at 1, so any posted log
            // has an id above zero.
            Assert.True(log.TotalPhysicalMemory > 0 && log.TransactionLogId > 0);
        }

        [Fact]
        public void NoTransactionLogWithoutAComputerIdOrForAnUnknownComputer()
        {
            // TestLid2 has no Computer.txt and PC-X is not on the server, so neither gets a log
            // and the call returns an empty dictionary instead of throwing.
            AddLocation("TestLid2", null);
            AddLocation("TestLid3", "PC-X");

            Assert.Empty(VtsService.ReportSystemVersion(new[] { "TestLid2", "TestLid3" }));
            Assert.Null(VtsService.GetTransactionLog("PC-Y"));
            var log = LogText();
            // The not-found error is caught and written to the log with the message VtsTools puts
            // in its WebServiceException.
            Assert.Contains("Exception in VtsService.ReportSystemVersion", log);
            Assert.Contains("Computer PC-Y not found.", log);
        }

        [Theory]
        [InlineData("PC-1", false)]
        [InlineData("PC-Q", true)]
        public void ReportAssembliesSendsEachAssemblyAndGivesTheResult(string computerId, bool quarantined)
        {
            // A fresh transaction log is needed because VtsTools accepts assembly details only for
            // a log it has posted.
            var log = VtsService.GetTransactionLog(computerId);

            // Take(1) sends only the first record; IsQuarantined is true only for the computer on
            // the server's quarantined list.
            Assert.Equal(quarantined, VtsService.ReportAssemblies(log, "LID1", Assemblies("1.0").Take(1).ToList()).IsQuarantined);
            // AssemblyLogDetails holds what the server received under that log's id; the sent
            // record must carry the location id passed to ReportAssemblies.
            var sent = VtsTools.AssemblyLogDetails[log.TransactionLogId].Single();
            Assert.Equal(("MivoNo", "1.0", "LID1"), (sent.SoftwareName, sent.CurrentVersion, sent.LID));
        }

        [Fact]
        public void ComputerAndItsApprovedSoftwareComeFromTheServer()
        {
            Assert.True(ComputerHelper.IsFrozen(VtsService.GetComputer("PC-F")));
            var computer = VtsService.GetComputer("PC-1");
            Assert.Equal("LID1", computer.LocationId);
            Assert.False(ComputerHelper.IsFrozen(computer));
            // The server's list comes back with its own spelling and order.
            Assert.Equal(new[] { "MIVONO", "eiserver" }, VtsService.GetSoftwareForComputer("PC-1").Select(s => s.SoftwareName));
        }

        [Fact]
        public void UnknownComputerIsNullAndLogged()
        {
            // An unknown computer gives null plus a log entry, and IsFrozen treats null as not
            // frozen.
            Assert.Null(VtsService.GetComputer("PC-Z"));
            Assert.False(ComputerHelper.IsFrozen(null));
            Assert.Contains("Computer PC-Z not found.", LogText());
        }

        [Fact]
        public void CheckForUpdatesListsTheAssembliesWhoseApprovedVersionDiffers()
        {
            // Only the first record differs in version: 3.1b against 3.1B is expected not to count
            // and the third record has no approved entry, so a single update results, named as in
            // the local record, with hash and URL from the server.
            var update = SoftwareUpdate.CheckForUpdates(VtsService.GetComputer("PC-1"), Assemblies("1.0")).Single();

            Assert.Equal(("MivoNo", "1.0", "2.0", "AB12", "file:///setup/MivoNoSetup.exe"),
                (update.Software, update.CurrentVersion, update.NextVersion, update.SoftwareHash, update.DownloadUrl));
            Assert.True(update.NeedsUpdate);
        }

        [Fact]
        public void UpdateListIsNullWithoutAssembliesAndEmptyWithoutResponses()
        {
            var responses = new List<SoftwareResponse> { new SoftwareResponse { SoftwareName = "MivoNo", CurrentVersion = "2.0" } };

            // An empty assembly list gives null, while assemblies with no responses give an empty
            // list, so a caller can meet either.
            Assert.Null(SoftwareUpdate.GetUpdateList(new List<BritetecAssembly>(), responses));
            Assert.Empty(SoftwareUpdate.GetUpdateList(Assemblies("1.0"), new List<SoftwareResponse>()));
        }

        [Fact]
        public void FrozenComputerKeepsEveryVersionAndNoTransactionLogGivesNull()
        {
            // A frozen computer still lists all three records, but none of them needs an update.
            var updates = SoftwareUpdate.CheckForUpdates(VtsService.GetComputer("PC-F"), Assemblies("1.0"));

            Assert.Equal(3, updates.Count);
            Assert.All(updates, u => Assert.False(u.NeedsUpdate));
            // A computer the server does not know gives null.
            Assert.Null(SoftwareUpdate.CheckForUpdates(new Computer { ComputerId = "PC-Z" }, Assemblies("1.0")));
        }

        [Fact]
        public void UpdateHelperFindsTheNewerApprovedVersions()
        {
            AddLocation("TestLid1", "PC-1", Record("MivoNo", "1.0"));

            // GetAssemblies reads the record AddLocation wrote, and the computer id in TestLid1
            // picks the server record used.
            var update = UpdateHelper.CheckForUpdates("TestLid1", FileHelper.GetAssemblies("TestLid1")).Single();

            Assert.Equal(("2.0", "AB12", "file:///setup/MivoNoSetup.exe"), (update.NextVersion, update.SoftwareHash, update.DownloadUrl));
            // A check that finds updates sends no message.
            Assert.Empty(Messages);
        }

        /// <summary>
        /// Each case stops before any update: frozen, quarantined, or already at the approved 2.0,
        /// and each sends exactly one message of the kind and text shown.
        /// </summary>
        [Theory]
        [InlineData("PC-F", "1.0", "Show: Computer PC-F is frozen.")]
        [InlineData("PC-Q", "1.0", "Error: Computer is in Group 10")]
        [InlineData("PC-1", "2.0", "Balloon: No Updates Found")]
        public void UpdateHelperSaysWhyThereAreNoUpdates(string computerId, string version, string message)
        {
            AddLocation("TestLid1", computerId, Record("MivoNo", version));

            // Null rather than an empty list is expected in every case.
            Assert.Null(UpdateHelper.CheckForUpdates("TestLid1", FileHelper.GetAssemblies("TestLid1")));
            Assert.Equal(new[] { message }, Messages);
        }
    }
}
