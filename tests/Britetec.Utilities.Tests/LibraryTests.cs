/*
 * Checks the updater library's local pieces one at a time against the files, registry and log that
 * UpdaterTest sets up and clears: assembly records read from XML, SHA-1 hashing, location folders,
 * the settings file, log levels and the framework and operating system checks. Each test writes
 * its input, calls one helper class and asserts on the result or on the text the log files hold
 * afterwards. The tests run one after another, as UpdaterTest's assembly attribute requires,
 * because they share the updater folder, the settings file and the registry key.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Britetec.Utilities.Tests
{
    public class LibraryTests : UpdaterTest
    {
        [Fact]
        public void AssemblyRecordIsReadAndSerializedBack()
        {
            // The location carries a file:\ prefix that the reader is expected to drop, and every
            // field, lastUpdate included, is set, so the round trip through Serialize is checked
            // on a complete record.
            var assembly = new BritetecAssembly(@"<Assembly><name>MivoNo</name><currentVersion>1.2</currentVersion>
                <location>file:\C:\Apps\MivoNo</location><lastUpdate>2026-01-02 10:15:00</lastUpdate></Assembly>");
            // Parsing the serialized text again shows that Serialize writes every field in a form
            // the constructor reads back.
            var copy = new BritetecAssembly(assembly.Serialize());

            foreach (var read in new[] { assembly, copy })
                Assert.Equal(("MivoNo", "1.2", @"C:\Apps\MivoNo", new DateTime(2026, 1, 2, 10, 15, 0)),
                    (read.Name, read.CurrentVersion, read.Location, read.LastUpdate));
        }

        [Fact]
        public void MissingLastUpdateIsTodayAtHalfPastElevenAndAPlainLocationStays()
        {
            // Record writes no lastUpdate element, so the constructor has to fall back to a
            // default, and a location without the file: prefix must come out unchanged.
            var assembly = new BritetecAssembly(Record("MivoNo", "1.0", @"D:\MivoNo"));

            // AddHours(11.5) on today's midnight gives 11:30 today.
            Assert.Equal(DateTime.Today.AddHours(11.5), assembly.LastUpdate);
            Assert.Equal(@"D:\MivoNo", assembly.Location);
        }

        [Fact]
        public void Sha1IsUpperCaseHex()
        {
            // The uppercase 40-digit hex string the test expects for the three characters of
            // "abc"; the same text reached as a string, a byte array and a file must all give it.
            const string abc = "A9993E364706816ABA3E25717850C26C9CD0D89D";
            var file = Path.Combine(Temp, "abc.txt");
            File.WriteAllText(file, "abc");

            Assert.Equal(abc, Cipher.GenerateSha1("abc"));
            // 97, 98 and 99 are the character codes of a, b and c, so this is the same input as
            // the string above.
            Assert.Equal(abc, Cipher.GenerateSha1(new byte[] { 97, 98, 99 }));
            Assert.Equal(abc, Cipher.GenerateSha1ForFile(file));
            Assert.True(Cipher.TestHash(abc, file));
            // ToHex pads each byte to two uppercase digits: 0 gives 00 and 255 gives FF.
            Assert.Equal("00FF", Cipher.ToHex(new byte[] { 0, 255 }));
            // FirstN cuts to n characters, keeps a shorter string whole and turns null into an
            // empty string rather than throwing.
            Assert.Equal(("A999", "ab", ""), (Cipher.FirstN(abc, 4), Cipher.FirstN("ab", 4), Cipher.FirstN(null, 4)));
        }

        [Fact]
        public void MissingFileHashesToEmptyAndFailsTestHash()
        {
            var missing = Path.Combine(Temp, "missing.exe");

            // A missing file gives an empty hash instead of an exception, and TestHash then
            // reports a mismatch against a real hash.
            Assert.Equal("", Cipher.GenerateSha1ForFile(missing));
            Assert.False(Cipher.TestHash(Cipher.GenerateSha1("abc"), missing));
        }

        [Fact]
        public void LocationsComputerIdAndAssembliesAreReadFromTheUpdaterFolder()
        {
            // The computer id is written with spaces and a CRLF around it, so GetComputerId must
            // trim it to PC-1.
            AddLocation("TestLid1", " PC-1 \r\n", Record("MivoNo", "1.0"), Record("EIServer", "3.1"));

            Assert.Contains("TestLid1", FileHelper.GetLocationIds());
            Assert.Equal("PC-1", FileHelper.GetComputerId("TestLid1"));
            // Sorted because the order in which the folder's XML files are read is not part of
            // what is asserted.
            Assert.Equal(new[] { "EIServer", "MivoNo" }, FileHelper.GetAssemblies("TestLid1").Select(a => a.Name).OrderBy(n => n));
        }

        [Fact]
        public void FolderWithoutComputerTxtIsNoLocation()
        {
            // A null computer id makes AddLocation skip Computer.txt.
            AddLocation("TestLid2", null, Record("MivoNo", "1.0"));

            Assert.DoesNotContain("TestLid2", FileHelper.GetLocationIds());
            // GetComputerId gives an empty string, not null, when Computer.txt is absent, and an
            // unknown location gives an empty assembly list.
            Assert.Equal("", FileHelper.GetComputerId("TestLid2"));
            Assert.Empty(FileHelper.GetAssemblies("NoSuchLid"));
        }

        [Fact]
        public void SettingsAreDefaultedWhenAbsentThenReadFromSettingsJson()
        {
            // TZ is switched and TimeZoneInfo's cache cleared so local time is re-read for a zone
            // far from UTC; the default StartupTime must still be 23:30 local today, before and
            // after a save and reload. The finally block restores the variable and clears the
            // cache again so later tests see the old zone.
            var tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // The base constructor deleted the settings file, so this construction has to fall
                // back to defaults and write them out, which the File.Exists assert checks.
                var updater = new UpdaterSettings();

                Assert.True(updater.Settings.AutoUpdate);
                Assert.Equal(DateTime.Today.AddHours(23.5), updater.Settings.StartupTime);
                Assert.True(File.Exists(SettingsPath));
                updater.Settings.AutoUpdate = false;
                updater.SaveSettings();
                // A fresh UpdaterSettings reads the saved file, so AutoUpdate false must survive
                // while StartupTime keeps its default.
                var read = new UpdaterSettings().Settings;
                Assert.False(read.AutoUpdate);
                Assert.Equal(DateTime.Today.AddHours(23.5), read.StartupTime);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Theory]
        [InlineData("{not json")]
        [InlineData("")]
        public void BrokenSettingsJsonIsReplacedByTheDefaults(string text)
        {
            // Both malformed JSON and an empty file must count as invalid: the defaults replace
            // the file and the log line quotes the rejected text.
            File.WriteAllText(SettingsPath, text);

            Assert.True(new UpdaterSettings().Settings.AutoUpdate);
            Assert.Contains("\"AutoUpdate\":true", File.ReadAllText(SettingsPath));
            Assert.Contains("Invalid settings, writing default settings - " + text, LogText());
        }

        [Fact]
        public void LinesReachTheLogFileAtTheirLevel()
        {
            // A fresh id keeps lines from earlier runs, which stay in the log files, from
            // satisfying the patterns.
            var id = Guid.NewGuid().ToString("N");
            // The static WriteLog takes no level; the first assertion expects it to write at INFO.
            Log.WriteLog("info " + id);
            Log.Instance.WriteLog("warn " + id, Verbosity.Warn);
            // An exception is expected to be logged with its type name, which ends in Exception,
            // before its message.
            Log.Instance.WriteLog(new InvalidOperationException("boom " + id), Verbosity.Error);
            Log.Instance.WriteLog("fatal " + id, Verbosity.Fatal);
            Log.Instance.WriteLog("debug " + id, Verbosity.Debug);

            var log = LogText();
            Assert.Matches($"INFO .*info {id}", log);
            Assert.Matches($"WARN .*warn {id}", log);
            Assert.Matches($"ERROR .*Exception: boom {id}", log);
            Assert.Matches($"FATAL .*fatal {id}", log);
            // Debug lines are filtered out at the logger's level, so this one never reaches the
            // files.
            Assert.DoesNotContain("debug " + id, log);
        }

        [Fact]
        public void PrerequisitesReadThisMachine()
        {
            // Any value above the highest one in the theory below is expected to map to
            // FourFiveTwoOrLater.
            SetRelease(528040);

            Assert.Equal(FrameworkVersion.FourFiveTwoOrLater, Prerequisites.GetFrameworkVersion());
            // The test expects a Unix host, where the minimum operating system check fails.
            Assert.Equal(PlatformID.Unix, Prerequisites.GetOperatingSystemVersion());
            Assert.False(Prerequisites.IsMinimumOperatingSystem());
        }

        /// <summary>
        /// 378388 and 378389 sit on either side of the lowest boundary, so one unit decides between
        /// NotFourFive and FourFiveOrLater; the null case writes no Release value at all.
        /// </summary>
        [Theory]
        [InlineData(379893, FrameworkVersion.FourFiveTwoOrLater)]
        [InlineData(378675, FrameworkVersion.FourFiveOneOrLater)]
        [InlineData(378389, FrameworkVersion.FourFiveOrLater)]
        [InlineData(378388, FrameworkVersion.NotFourFive)]
        [InlineData(null, FrameworkVersion.Unknown)]
        public void ReleaseValueMapsToTheFrameworkVersion(int? release, FrameworkVersion expected)
        {
            // Only SetRelease writes the key and Dispose removes it after such a test, so the null
            // case reads whatever the machine itself holds, Unknown where it has no value.
            if (release != null) SetRelease(release.Value);

            Assert.Equal(expected, Prerequisites.GetFrameworkVersion());
        }
    }
}
