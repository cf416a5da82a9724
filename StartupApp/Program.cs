namespace StartupApp
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Main program class that collects crash dump files from the Windows Error Reports
    /// and uploads them to the FTP server for technical support.
    /// </summary>
    class Program
    {
        #region Fields and constants

        /// <summary>
        /// Directory path for where dump files go.
        /// </summary>
        private static readonly string DumpPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        private const int WindowsXPVersion = 501;

        #endregion

        #region Methods

        private static bool GetWERoutofRegistry()
        {
            bool WERon = false;

            // Read the WER registry key
            object WER = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Braveren\Studio 2", @"WER", 0);
            // The value must be a DWORD equal to 1. A missing value gives the default of 0, and a
            // missing key gives null; both leave WER handling off.
            if ((WER != null) && (WER is Int32) && (1 == ((Int32)WER)))
            {
                WERon = true;
            }

            return WERon;
        }

        /// <summary>
        /// If Windows Error Reporting is enabled in the registry, the application reads the Windows Error Reports
        /// and moves the dump files of Studio crashes (including crashes reported by rm.exe) to the dump folder.
        /// 
        /// The application then uploads all files in the dump folder that contain the computers unique hostname
        /// and still have the archive attribute set. The hostname check prevents upload of files that do not
        /// originate from the local machine. After an upload attempt the archive attribute is cleared.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        static void Main(string[] args)
        {
            bool uploadFailure = false;

            try
            {

                // Activate crash upload
                Console.Write("CrashDumpUpload: ");
                // Waits about ten seconds before doing any work, printing one dot per second.
                for (int i = 0; i < 10; ++i)
                {
                    Console.Write(".");
                    Thread.Sleep(1000);
                }
                Console.Write("\n");

                if (GetWERoutofRegistry())
                {
                    // WER reports on XP are handled differently from WER reports on other versions of Windows
                    bool isWindowsXP = ((Environment.OSVersion.Version.Major * 100) + Environment.OSVersion.Version.Minor) == WindowsXPVersion;

                    if (isWindowsXP)
                    {
                        UploadWerReportOnXP();
                    }
                    else
                    {
                        MoveWerReports();
                    }

                    Console.Write("WER done \n\n");
                }

                string[] dumpFiles = Directory.GetFiles(DumpPath);
                if (dumpFiles.Length > 0)
                {
                    for (int i = 0; i < dumpFiles.Length; ++i)
                    {
                        string filename = dumpFiles[i];
                        // Full paths are searched, so the host name is also matched in the
                        // directory part; the check needs pos > 0, and the name sent to the server
                        // is the text from the match to the end of the path.
                        int pos = filename.IndexOf(Environment.MachineName);

                        // Only upload files from this machine that have not been handled yet.
                        if (pos > 0)
                        {
                            FileAttributes attributes = File.GetAttributes(filename);
                            // Testing the flag string for "Archive" stands in for a bitwise check
                            // on FileAttributes.Archive; clearing the attributes below makes each
                            // file count as handled after a single attempt.
                            if (attributes.ToString().Contains("Archive"))
                            {
                                string baseFilename = filename.Substring(pos);
                                // A failed upload keeps the flag set, whatever the files after it
                                // give, so the result printed at the end reports it.
                                uploadFailure |= !UploadFileToFTP(baseFilename, filename);
                                // Attributes are reset whether or not the upload succeeded, so a
                                // failed file is not offered again on the next run.
                                File.SetAttributes(filename, FileAttributes.Normal);
                            }
                        }
                    }
                }
            }
            catch (SystemException)
            {
                uploadFailure = true;
            }

            if (uploadFailure)
            {
                Console.Write("Unable to complete - exception crash dump upload.\n");
            }
            else
            {
                Console.Write("crash dump files upload complete.\n");
            }
        }

        #region Reading Windows Error Reports

        private static void MoveWerReports()
        {
            string werDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                + "\\"
                + @"Microsoft\Windows\WER\ReportQueue";

            Console.Write("dump files in " + werDir + '\n');
            if (Directory.Exists(werDir))
            {
                string[] noFiles = Directory.GetFiles(werDir);
                string[] dirCrashReports = Directory.GetDirectories(werDir);

                // Go through the error reports (each stored in separate folder) and check for production related crashes.
                #region SweepErrorReports

                for (uint i = 0; i < dirCrashReports.Length; ++i)
                {
                    try
                    {
                        string[] files = Directory.GetFiles(dirCrashReports[i]);
                        bool relevantFile = false;
                        string fileMdmp = null;
                        string fileHdmp = null;
                        string filename = null;
                        string os = "";
                        string appVersion = "";

                        
                        for (uint j = 0; j < files.Length; ++j)
                        {
                            // Look for the report.wer to see if it is a Studio crash
                            if (files[j].ToLower().EndsWith("report.wer"))
                            {
                                // Open the report.wer
                                using (StreamReader streamReader = new StreamReader(files[j], Encoding.Unicode))
                                {
                                    while (!streamReader.EndOfStream)
                                    {
                                        // Lines are lowered once here, so every later match is
                                        // case-insensitive and every extracted file name is lower
                                        // case.
                                        string rString = streamReader.ReadLine().ToLower();

                                        // Get the version parts needed for the filename
                                        if (rString.StartsWith("sig[1].value"))
                                        {
                                            rString = rString.Substring(rString.IndexOf('=') + 1);
                                            string[] parts = rString.Split(new char[] { '.' });

                                            // Four dotted parts are needed; part 3 gives the OS
                                            // token and parts 2, 1 and 0 are joined in reverse as
                                            // the version. Otherwise both keep their empty
                                            // defaults.
                                            if (4 == parts.Length)
                                            {
                                                os = parts[3];
                                                appVersion = parts[2] + parts[1] + parts[0];
                                            }
                                        }

                                        // Get the KDMP that indicates a corrupt thread on the stack
                                        if (rString.EndsWith("ngstudio.exe.hu.kdmp"))
                                        {
                                            fileHdmp = rString.Substring(rString.IndexOf('=') + 1);
                                        }

                                        // Mark the report as relevant if it is a Studio crash
                                        if (rString.Contains("ngstudio.exe") || rString.Contains("rm.exe"))
                                        {
                                            relevantFile = true;
                                        }
                                        else if (rString.Contains("wer"))
                                        {
                                            // Get the filename of the MDMP or HDMP
                                            if (rString.EndsWith(".mdmp"))
                                            {
                                                fileMdmp = rString.Substring(rString.IndexOf('=') + 1);
                                                // Reading stops at the first dump entry, so any
                                                // entry after it, including a process name that
                                                // would mark the report relevant, is not seen.
                                                break;
                                            }
                                            else if (rString.EndsWith(".hdmp"))
                                            {
                                                filename = rString.Substring(rString.IndexOf('=') + 1);
                                                break;
                                            }
                                        }
                                    }
                                }
                                // There is nothing more to be found in a WER dir
                                break;
                            }
                        }

                        // Move the crash report to the dump dir
                        if (relevantFile)
                        {
                            if (filename != null ||
                                fileMdmp != null ||
                                fileHdmp != null)
                            {
                                // Select the source file
                                string movefileFrom = null;
                                // Preference order is mdmp, then hdmp, then the kdmp-style file. A
                                // null name is joined as an empty string and yields the folder
                                // path, which File.Exists reports as false.
                                if (File.Exists(dirCrashReports[i] + "\\" + fileMdmp))
                                {
                                    movefileFrom = fileMdmp;
                                }
                                else if (File.Exists(dirCrashReports[i] + "\\" + filename))
                                {
                                    movefileFrom = filename;
                                }
                                else if (File.Exists(dirCrashReports[i] + "\\" + fileHdmp))
                                {
                                    movefileFrom = fileHdmp;
                                }

                                // Move the file
                                if (movefileFrom != null)
                                {
                                    // Add the WER dir to the path of the file to be moved
                                    movefileFrom = dirCrashReports[i] + "\\" + movefileFrom;

                                    try
                                    {
                                        // Use WER report creation time for the filename and the date in the file (wer version isn't compatible with file date)
                                        DateTime CreationTime = File.GetCreationTime(movefileFrom);
                                        string dumpName = GetDumpName(os, CreationTime, appVersion);

                                        // Move the file
                                        File.Move(movefileFrom, Path.Combine(DumpPath, string.Format("{0}.dmp", dumpName)));

                                        // Remove WER file
                                        File.Delete(dirCrashReports[i] + "\\" + "report.wer");                                      
                                    }
                                    catch (IOException)
                                    {
                                        // It is ok to skip this file, there will be an update soon.
                                    }
                                }
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // If the file does not have what we want, then we skip it.
                    }
                }

                #endregion // SweepErrorReports
            }
            else
            {
                Console.Write("WER directory doesn't exist\n");
            }
        }

        #endregion // Reading Windows Error Reports



        #region FTP upload

        /// Upload a crash file to the FTP server for technical support
        private static bool UploadFileToFTP(string baseFilename, string filename)
        {
            using (WebClient client = new WebClient())
            {
                // Setting the proxy to null sends the FTP request directly instead of through the
                // system proxy.
                client.Proxy = null;

                // The account comes from the program's configuration file (App.config).
                client.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["FtpUser"], ConfigurationManager.AppSettings["FtpPassword"]);
                client.BaseAddress = "ftp://ftp.crashupload.example";

                Console.Write("Uploading " + filename + ".\n");

                try
                {
                    // Because the base address has no trailing slash, the remote path is formed by
                    // plain string joining, so baseFilename must begin with a character that can
                    // follow the host name.
                    client.UploadFile(client.BaseAddress + baseFilename, filename);
                }
                catch (WebException)
                {
                    return false;
                }

                Console.Write("Upload of " + filename + " complete.\n");
            }

            return true;
        }

        #endregion


        #region XP WER

        /// Move WER reports for Windows XP. Compressed WER reports (.cab) of Studio crashes
        /// are moved from the dumps folder to the dump folder under a unique name.
        private static void UploadWerReportOnXP()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Braveren\Dumps");
            if (Directory.Exists(dir))
            {
                foreach (var fileName in Directory.GetFiles(dir, "*.cab", SearchOption.AllDirectories))
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    DirectoryInfo directoryInfo = fileInfo.Directory;

                    // Climbs from the cab's folder until the parent is named ngstudio.exe; the
                    // folder reached has the dotted version name. Reaching the root without a
                    // match sets directoryInfo to null so the file is skipped.
                    while (directoryInfo.Parent == null || directoryInfo.Parent.Name != "ngstudio.exe")
                    {
                        if (directoryInfo.Parent != null)
                        {
                            directoryInfo = directoryInfo.Parent;
                        }
                        else
                        {
                            directoryInfo = null;
                            break;
                        }
                    }
                    if (directoryInfo != null)
                    {
                        string[] filenameParts = directoryInfo.Name.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        // Only names with exactly four dot-separated parts are used; part 3
                        // becomes the OS token and parts 2, 1 and 0 are joined in that order as
                        // the build number.
                        if (4 == filenameParts.Length)
                        {
                            String dumpName = GetDumpName(filenameParts[3], fileInfo.LastWriteTime, filenameParts[2] + filenameParts[1] + filenameParts[0]);
                            File.Move(fileName, Path.Combine(DumpPath, string.Format("{0}.cab", dumpName)));
                            // After a successful Move the source no longer exists, and File.Delete
                            // does nothing for a missing file.
                            File.Delete(fileName);
                        }
                    }
                }
            }
        }

        #endregion // XP WER

        #region File naming

        private static String GetDumpName(string appVersion, DateTime creationTime, string buildNumber)
        {
            // Find a free name for the dump to avoid overwriting a file that has not been uploaded.
            string dumpName = string.Empty;
            // Up to 99 suffixes are tried per machine, version and day; if all are taken, the last
            // candidate (suffix 99) is returned and the move into the dump folder fails because
            // the target exists.
            for (int i = 1; i < 100; ++i)
            {
                // Example: machine PC1, version 7601, 2013-05-04, first free slot, build 1520
                // gives "PC1 Elromex 7601 MicroDump 2013 5 4 1 1520". Month and day are not
                // zero-padded.
                dumpName = string.Format("{0} Elromex {1} MicroDump {2} {3} {4} {5} {6}",
                Environment.MachineName,
                appVersion,
                creationTime.Year.ToString(),
                creationTime.Month.ToString(),
                creationTime.Day.ToString(),
                i.ToString(),
                buildNumber
                );

                try
                {
                    // The trailing wildcard makes a name count as taken whatever its extension, so
                    // a .dmp and a .cab never share a name.
                    string[] listFiles = Directory.GetFiles(DumpPath, dumpName + "*");
                    if (0 == listFiles.Length)
                    {
                        return dumpName;
                    }
                }
                catch (Exception err)
                {
                    Console.Write("Exception: " + err + " occurred in App::GetDumpName");
                }
            }

            return dumpName;
        }

        #endregion // File naming

        #endregion // Methods
    }
}
