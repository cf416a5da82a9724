namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using Microsoft.Win32;
    using Xunit;

    [CollectionDefinition("StartupApp", DisableParallelization = true)]
    public class StartupAppCollection
    {
    }

    /// <summary>
    /// StartupApp, the crash-dump upload program, run as a program is (its Main, in a domain of its
    /// own) with its folders and registry in a temporary folder, as the README runs it: Mono's
    /// LocalApplicationData (the report folder) is under XDG_DATA_HOME, its ApplicationData (the
    /// dump folder) is XDG_CONFIG_HOME, its machine registry is at MONO_REGISTRY_PATH. The
    /// collection runs alone, as it changes process-wide environment variables.
    /// </summary>
    [Collection("StartupApp")]
    public class StartupAppTests : IDisposable
    {
        private static readonly string[] Variables = { "XDG_DATA_HOME", "XDG_CONFIG_HOME", "MONO_REGISTRY_PATH" };

        private readonly string root = TestSetup.NewFolder("StartupApp");
        private readonly string[] oldValues = Array.ConvertAll(Variables, Environment.GetEnvironmentVariable);
        private readonly string dumps;
        private readonly string queue;

        public StartupAppTests()
        {
            foreach (string variable in Variables)
                Environment.SetEnvironmentVariable(variable, Path.Combine(root, variable));
            dumps = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
            // The same string the program builds, so that the test holds with or without MONO_IOMAP.
            queue = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + @"Microsoft\Windows\WER\ReportQueue";
        }

        public void Dispose()
        {
            for (int i = 0; i < Variables.Length; i++)
                Environment.SetEnvironmentVariable(Variables[i], oldValues[i]);
            Directory.Delete(root, true);
        }

        /// Writes a report folder with its report.wer and the dump it names, which holds the
        /// program's name; returns the dump's path.
        private string Report(string folder, string app)
        {
            string dir = Path.Combine(queue, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "report.wer"),
                "Sig[0].Value=" + app + "\r\nSig[1].Value=2.10.3.4117\r\nFile[0].CabName=wer1a2b.tmp.mdmp\r\n", Encoding.Unicode);
            string dump = dir + "\\" + "wer1a2b.tmp.mdmp";
            File.WriteAllText(dump, app);
            return dump;
        }

        /// The dump name: machine, version part 3, date, free slot, version parts 2, 1, 0.
        private string DumpName(DateTime created, int slot)
        {
            return Path.Combine(dumps, string.Format("{0} Elromex 4117 MicroDump {1} {2} {3} {4} 3102.dmp",
                Environment.MachineName, created.Year, created.Month, created.Day, slot));
        }

        /// Windows error reporting is on for the studio (its installer sets the value).
        private static void TurnOnErrorReporting()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Braveren\Studio 2", "WER", 1, RegistryValueKind.DWord);
        }

        /// <summary>
        /// The studio's crash dumps (its own and those rm.exe reported) move into the dump folder
        /// under their dump names, each in the next free slot; another program's report stays.
        /// </summary>
        [Fact]
        public void TheProgramMovesTheStudiosCrashDumpsIntoFreeSlotsOfTheDumpFolderAndLeavesOtherReports()
        {
            string studio = Report("AppCrash_NGStudio.exe_1", "NGStudio.exe");
            string rm = Report("AppCrash_rm.exe_1", "rm.exe");
            string other = Report("AppCrash_Other.exe_1", "Other.exe");
            DateTime created = File.GetCreationTime(studio);
            File.WriteAllText(DumpName(created, 1), "not uploaded yet");

            AppDomain program = AppDomain.CreateDomain("StartupApp", null, AppDomain.CurrentDomain.SetupInformation);
            program.DoCallBack(TurnOnErrorReporting);
            program.ExecuteAssembly(Assembly.Load("StartupApp").Location);
            AppDomain.Unload(program);

            Assert.False(File.Exists(studio) || File.Exists(rm));
            Assert.Equal("not uploaded yet", File.ReadAllText(DumpName(created, 1)));
            Assert.Equal(new[] { "NGStudio.exe", "rm.exe" }, new[] { File.ReadAllText(DumpName(created, 2)), File.ReadAllText(DumpName(created, 3)) }.OrderBy(n => n));
            Assert.True(File.Exists(other));
        }

        /// An FTP request that keeps the account it is given and fails, as no server is here.
        public class FtpRecorder : WebRequest, IWebRequestCreate
        {
            public WebRequest Create(Uri uri) { return new FtpRecorder(); }
            public override ICredentials Credentials { get { return null; } set { AppDomain.CurrentDomain.SetData("account", ((NetworkCredential)value).UserName + ":" + ((NetworkCredential)value).Password); } }
            public override string Method { get; set; }
            public override IWebProxy Proxy { get; set; }
            public override string ContentType { get; set; }
            public override long ContentLength { get; set; }
            public override WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
            public override Stream GetRequestStream() { throw new WebException("no server"); }
        }

        private static void UploadADump()
        {
            WebRequest.RegisterPrefix("ftp:", new FtpRecorder());
            MethodInfo upload = Assembly.Load("StartupApp").GetType("StartupApp.Program").GetMethod("UploadFileToFTP", BindingFlags.NonPublic | BindingFlags.Static);
            AppDomain.CurrentDomain.SetData("uploaded", upload.Invoke(null, new object[] { "dump.dmp", (string)AppDomain.CurrentDomain.GetData("dump") }));
        }

        /// <summary>
        /// The upload signs in with the account that the program's configuration file holds.
        /// </summary>
        [Fact]
        public void TheUploadSignsInWithTheAccountOfTheProgramsConfiguration()
        {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = Path.Combine(root, "StartupApp.exe.config");
            File.WriteAllText(setup.ConfigurationFile, "<configuration><appSettings><add key=\"FtpUser\" value=\"support\" /><add key=\"FtpPassword\" value=\"dumps\" /></appSettings></configuration>");
            AppDomain program = AppDomain.CreateDomain("StartupApp", null, setup);
            program.SetData("dump", Report("AppCrash_NGStudio.exe_1", "NGStudio.exe"));
            program.DoCallBack(UploadADump);

            Assert.Equal(false, program.GetData("uploaded"));
            Assert.Equal("support:dumps", program.GetData("account"));
            AppDomain.Unload(program);
        }
    }
}
