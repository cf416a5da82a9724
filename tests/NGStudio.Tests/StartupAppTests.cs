namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using Xunit;

    [CollectionDefinition("StartupApp", DisableParallelization = true)]
    public class StartupAppCollection
    {
    }

    /// <summary>
    /// StartupApp's error report sweep (Program.MoveWerReports), run on a temporary report folder
    /// (XDG_DATA_HOME is Mono's LocalApplicationData) and a temporary dump folder. The collection
    /// runs alone, as it changes a process-wide environment variable.
    /// </summary>
    [Collection("StartupApp")]
    public class StartupAppTests : IDisposable
    {
        private static readonly Type Program = Assembly.Load("StartupApp").GetType("StartupApp.Program");
        private static readonly FieldInfo DumpPath = Program.GetField("DumpPath", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly string root = Path.Combine(Path.GetTempPath(), "StartupAppTests_" + Guid.NewGuid().ToString("N"));
        private readonly string dumps;
        private readonly string queue;
        private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly object oldDumpPath = DumpPath.GetValue(null);

        public StartupAppTests()
        {
            dumps = Directory.CreateDirectory(Path.Combine(root, "dumps")).FullName;
            DumpPath.SetValue(null, dumps);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            // The same string the program builds, so that the test holds with or without MONO_IOMAP.
            queue = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + @"Microsoft\Windows\WER\ReportQueue";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            DumpPath.SetValue(null, oldDumpPath);
            Directory.Delete(root, true);
        }

        /// Writes a report folder with its report.wer and the dump it names; returns the dump's path.
        private string Report(string folder, string app)
        {
            string dir = Path.Combine(queue, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "report.wer"),
                "Sig[0].Value=" + app + "\r\nSig[1].Value=2.10.3.4117\r\nFile[0].CabName=wer1a2b.tmp.mdmp\r\n", Encoding.Unicode);
            string dump = dir + "\\" + "wer1a2b.tmp.mdmp";
            File.WriteAllText(dump, "dump");
            return dump;
        }

        private static void Sweep()
        {
            Program.GetMethod("MoveWerReports", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// The dump name: machine, version part 3, date, free slot, version parts 2, 1, 0.
        private string DumpName(DateTime created, int slot)
        {
            return Path.Combine(dumps, string.Format("{0} Elromex 4117 MicroDump {1} {2} {3} {4} 3102.dmp",
                Environment.MachineName, created.Year, created.Month, created.Day, slot));
        }

        [Fact]
        public void SweepMovesStudioCrashDumpIntoDumpFolderUnderItsDumpName()
        {
            string dump = Report("AppCrash_NGStudio.exe_1", "NGStudio.exe");
            DateTime created = File.GetCreationTime(dump);

            Sweep();

            Assert.False(File.Exists(dump));
            Assert.Equal(new[] { DumpName(created, 1) }, Directory.GetFiles(dumps));
        }

        [Fact]
        public void SweepLeavesReportOfAnotherProgram()
        {
            string dump = Report("AppCrash_Other.exe_1", "Other.exe");

            Sweep();

            Assert.True(File.Exists(dump));
            Assert.Empty(Directory.GetFiles(dumps));
        }

        [Fact]
        public void SweepTakesNextSlotWhenDumpNameIsTaken()
        {
            string dump = Report("AppCrash_rm.exe_1", "rm.exe");
            DateTime created = File.GetCreationTime(dump);
            File.WriteAllText(DumpName(created, 1), "not uploaded yet");

            Sweep();

            Assert.Equal("not uploaded yet", File.ReadAllText(DumpName(created, 1)));
            Assert.Equal("dump", File.ReadAllText(DumpName(created, 2)));
        }
    }
}
