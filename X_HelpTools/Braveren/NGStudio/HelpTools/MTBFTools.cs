/*
 * Tracks application working time and crash counts for a mean-time-between-failures log, keeping
 * every counter in registry values under the current user's key. MTBF_StartNG first runs the start
 * branch of Write2MTBFFile, which reads the start, stop and work counters left by earlier
 * sessions. When a day has passed since the last logged date, the build changed or a counter fell
 * below its baseline, that branch appends a line to a text file and moves the reported baselines
 * forward. MTBF_StartNG then starts a background thread that calls CalculateWorkTime each minute
 * to add capped work seconds to the stored total. MTBF_StopNG clears the watch flag and runs one
 * last calculation, while GetMTBFData and MTBFReportDone read and clear the pending report totals.
 */
using System;
using System.IO;
using System.Windows;
using System.Reflection;
using Microsoft.Win32;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.NGStudio.ElromexTools;
using System.Threading;


namespace Braveren.NGStudio.HelpTools {

    public class MTBFTools
    {

        /// <summary>
        /// Registry location of all counters; Registry.GetValue returns null while this key does
        /// not exist, which every read below checks for, and Registry.SetValue creates it.
        /// </summary>
        private static string MTBFREGKEY = @"HKEY_CURRENT_USER\Software\" + BraverenStudio.BraverenStudioRegPath + @"\MTBF";

        private static DateTime myStartTime;
        /// <summary>
        /// Date of the last logged report, parsed back from a date-only string so it sits at
        /// midnight; its default of tick zero makes the day check in the start branch pass when no
        /// date has been stored.
        /// </summary>
        private static DateTime LastLogTime = new DateTime(0);
        private static DateTime myTime;
        /// <summary>
        /// Time of the previous CalculateWorkTime call; the gap to it caps how many seconds one
        /// call may add.
        /// </summary>
        private static DateTime LastTime = new DateTime(0);
        private static DateTime myEndTime;
        
        /// <summary>
        /// Shared with the background thread: the thread keeps looping while this is true, and
        /// CalculateWorkTime stops counting new runtime work time once it is false.
        /// </summary>
        private static bool WatchMTBF = false;
        private static Thread watcherThread = null;

        /// <summary>
        /// This value and the next hold the runtime service's work time now and at the previous
        /// calculation; only their difference is counted, so each second is added once.
        /// </summary>
        private static int SessionFIOTimeinSec = 0;
        private static int LastFIOTimeinSec = 0;
        /// <summary>
        /// Kept in seconds and divided by 60 anew on each write, so partial minutes are not lost
        /// between calls.
        /// </summary>
        private static int SessionWorkTimeinSec = 0;
        private static int BitOS = 32;
        /// <summary>
        /// Stored minute total read at start; the registry value is rewritten as this baseline plus
        /// the session minutes, not incremented in place.
        /// </summary>
        private static int iRegistryWorkingMinutes;


        /// <summary>
        /// The report in Write2MTBFFile runs before the session counters and this baseline are
        /// reset below, so it covers the stored totals of earlier sessions only.
        /// </summary>
        public static void MTBF_StartNG()
        {
            ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF START StudioNG\n"); 

            WatchMTBF = false;
            myStartTime = DateTime.Now;
            LastTime = DateTime.Now;
            BitOS = 32;
            if (OSVersionUtil.Is64BitOS)
                BitOS = 64;

            Write2MTBFFile("START StudioNG ", true, false);

            SessionFIOTimeinSec = 0;
            LastFIOTimeinSec = 0;
            SessionWorkTimeinSec = 0;
            iRegistryWorkingMinutes = 0;

            // If the value is not an integer, the session starts from zero minutes and the first
            // write replaces the stored total.
            object val = Registry.GetValue(MTBFREGKEY, "WorkTime", 0);
            if ((val != null) && (val is int))
            {
                iRegistryWorkingMinutes = (int)val;
            }

            // Set just before the thread starts; as a background thread it does not keep the
            // process alive at exit.
            WatchMTBF = true;

            watcherThread = new Thread(BackgroundMTBFThread);
            watcherThread.Priority = ThreadPriority.BelowNormal;
            watcherThread.Name = "BackgroundMTBFThread";
            watcherThread.IsBackground = true;
            watcherThread.Start();
        }

        /// <summary>
        /// Adds the work done since the previous call and writes the new minute total. Work seconds
        /// are the growth of the runtime work time plus the statistics uptime in seconds, capped by
        /// the seconds since the last call (at least 60). For example, ten minutes into a session,
        /// 61 s after the last call, with 20 s of new runtime work and 600 s of uptime, 620 is
        /// capped to 61 and the session total grows by 61.
        /// </summary>
        private static void CalculateWorkTime()
        {
            int nAppUptimeinSec = 0;
            IRuntime runtimeservice = PublicInterface.Get(typeof(IRuntime)) as IRuntime;
            // Without the runtime service the previous value is kept, which equals the last seen
            // value, so the difference below is zero.
            if (runtimeservice != null)
                SessionFIOTimeinSec = runtimeservice.GetWorkTime();

            // A work time that goes backwards is clamped so the difference never turns negative.
            if (SessionFIOTimeinSec < LastFIOTimeinSec)
                SessionFIOTimeinSec = LastFIOTimeinSec;

            // After stop is requested the difference is forced to zero; only the uptime part can
            // still add time.
            if (WatchMTBF == false)
                SessionFIOTimeinSec = LastFIOTimeinSec;
            ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF RUN  FIO Time= " + SessionFIOTimeinSec + "sec \n");

            IStatistics stat = PublicInterface.Get<IStatistics>();
            if( stat != null) 
            {
                double uptime = stat.QueryUptime();
                // QueryUptime is in milliseconds; the integer cast drops the fraction, e.g. 5999.9
                // ms gives 5 s.
                nAppUptimeinSec = (int)(uptime/1000.0);
            }

            myTime = DateTime.Now;

            TimeSpan uptimeValueSinceStart = myTime.Subtract(myStartTime);
            TimeSpan uptimeValueSinceLast = myTime.Subtract(LastTime);
            LastTime = myTime;

            int nMaxPossibleUptime = 0;
            // Cap on seconds added per call: it stays 60 during the first two minutes, then
            // becomes the real gap since the last call, e.g. 1 min 5 s gives 65, while a gap under
            // 60 s is raised to 60.
            int nSevenMinInSeconds = 60;
            // Minutes since start are built from the Hours and Minutes parts of the span only.
            nMaxPossibleUptime += 60 * uptimeValueSinceStart.Hours + uptimeValueSinceStart.Minutes;
            if (nMaxPossibleUptime > 2)     // transition state less than 2 min uptime
            {
                // we call every 60sec -> should be less then nMaxPossibleUptime
                nSevenMinInSeconds = 60 * uptimeValueSinceLast.Minutes  + uptimeValueSinceLast.Seconds;
                if(nSevenMinInSeconds < 60) // uptimes way off, posible to cut off overflow
                    nSevenMinInSeconds = 60;
            }
            ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF RUN  this Session= " + nMaxPossibleUptime + "min  (FIO/App) (" + (SessionFIOTimeinSec - LastFIOTimeinSec) + "," + nAppUptimeinSec + " sec)");

            // The uptime term is not a difference, so once it exceeds the gap each call adds
            // exactly the cap.
            int nWorkSeconds = (SessionFIOTimeinSec - LastFIOTimeinSec) + nAppUptimeinSec;
            if (nWorkSeconds > nSevenMinInSeconds)
                nWorkSeconds = nSevenMinInSeconds;
            LastFIOTimeinSec = SessionFIOTimeinSec; // if FIO Time calculation is off, we get close next time

            // Only the uptime term can make this negative, since the runtime difference was
            // clamped to zero or more above.
            if (nWorkSeconds < 0)
            {
                nWorkSeconds = 0;
                ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF Increment <0 "); 
            }               

            SessionWorkTimeinSec += nWorkSeconds;

            // Example: 1200 stored minutes and 185 session seconds give 1200 + 3 = 1203; the
            // remaining 5 s count once the session reaches 240 s.
            int nTotalMinutes = iRegistryWorkingMinutes + SessionWorkTimeinSec / 60;
            Registry.SetValue(MTBFREGKEY, "WorkTime", nTotalMinutes);
            
            ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, 
                " Sum=" + nWorkSeconds + " adding " + SessionWorkTimeinSec + "sec for this session - new total is " + nTotalMinutes + " min\n"); 
        }

        /// <summary>
        /// Sleeps first, so the first calculation comes a minute after start; the flag is checked
        /// only after each calculation, so one more calculation runs after stop once the current
        /// sleep ends.
        /// </summary>
        private static void BackgroundMTBFThread(object threadParam)
        {
            do
            {
                Thread.Sleep(60000);
                CalculateWorkTime();
            } while (WatchMTBF == true);
        }
        
        /// <summary>
        /// Clears the flag before the final calculation in Write2MTBFFile, so that call counts no
        /// further runtime work, only the capped uptime part.
        /// </summary>
        public static void MTBF_StopNG()
        {
            WatchMTBF = false;
            myEndTime = DateTime.Now;

            Write2MTBFFile("STOP  StudioNG ", false, true);
            ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF STOP  StudioNG\n");
        }

        /// <summary>
        /// Reads the build number from version.ini in the executing assembly's folder: the second
        /// line with its BuildNr= prefix removed, so a space after the equals sign is kept. The
        /// result stays "0" when the file is absent.
        /// </summary>
        private static void GetBuildNumber(out string szBuild)
        {
            string CurrentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            // The directory of the CodeBase URI comes back with a file:\ prefix, which is stripped
            // to form a local path.
            string ProgVersIni = CurrentPath.Replace(@"file:\", "") + @"/version.ini";
            string szCurrentDrive = CurrentPath.Replace(@"file:\", "");
            szCurrentDrive.Remove(3);

            szBuild = "0";

            if (File.Exists(ProgVersIni))
            {
                StreamReader file = new StreamReader(ProgVersIni);
                string line = file.ReadLine();              // skip  first  line    [Build]
                line = file.ReadLine();                        // read second  line    BuildNr= 141     
                szBuild = line.Replace("BuildNr=", "");
            }
        }

        /// <summary>
        /// Returns the pending work minutes and crash count gathered by the start branch of
        /// Write2MTBFFile since the last MTBFReportDone; missing or non-integer values read as
        /// zero, and the result is true only when there are work minutes, whatever the crash count.
        /// </summary>
        internal static bool GetMTBFData(out int nWorkTime, out int nCrashCount)
        {
            nWorkTime = 0;
            nCrashCount = 0;

            object val = Registry.GetValue(MTBFREGKEY, "NextReportWorktime", 0);
            if ((val != null) && (val is int))
            {
                nWorkTime = (int)val;
            }

            val = Registry.GetValue(MTBFREGKEY, "NextReportCrashes", 0);
            if ((val != null) && (val is int))
            {
                nCrashCount = (int)val;
            }

            ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS,
                "MTBF Data for SmartMessage, Worktime: " + nWorkTime + " min, Crash count: " + nCrashCount + "\n");

            return nWorkTime > 0;
        }

        /// <summary>
        /// Clears the pending totals once they have been sent, so later start reports accumulate
        /// from zero; the last-reported baselines are left unchanged.
        /// </summary>
        internal static void MTBFReportDone()
        {
            Registry.SetValue(MTBFREGKEY, "NextReportWorktime", 0);
            Registry.SetValue(MTBFREGKEY, "NextReportCrashes", 0);

            ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF Data for SmartMessage has been reset\n");
        }


        /// <summary>
        /// The stop flag performs the final work-time calculation and returns; otherwise the start
        /// flag evaluates the stored counters and may write a report line. With neither flag set
        /// nothing is logged.
        /// </summary>
        private static void Write2MTBFFile(string szLog, bool bStart, bool bStop)
        {
            string szBuild = "0";
            GetBuildNumber(out szBuild);

            PublicInterface.Get<ISettings>();

            if (bStop == true)
            {
                // Adds the last stretch of work time to the registry before exit.
                CalculateWorkTime();

                TimeSpan uptimeValue = myEndTime.Subtract(myStartTime);
                return;
            }
            else if (bStart == true)
            {
                                
                //read Last Log Time to see if updated
                object val = Registry.GetValue(MTBFREGKEY, "Update date", "");
                // A stored date that cannot be parsed is replaced by today, so the daily check
                // below starts counting from now.
                if ((val != null) && (val is string))
                {
                    try
                    {
                        LastLogTime = Convert.ToDateTime((string)val);
                    }
                    catch (Exception )
                    {
                        // we need to reset it to start counting from now
                        LastLogTime = DateTime.Now;
                        Registry.SetValue(MTBFREGKEY, "Update date", LastLogTime.ToShortDateString());
                    }                    
                }
                
                ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF Start date: " + myStartTime.ToShortDateString() + "\n");
                ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF Last Log date: " + LastLogTime.ToShortDateString() + "\n");


                string szBuildNow = "0";
                GetBuildNumber(out szBuildNow);

                int lastStartsReported     = 0;   // registry values
                int lastCrashedReported    = 0;   // registry values
                int lastShutdownCrashedReported = 0;   // registry values
                int lastWorkReported       = 0;
                int nStarts                = 0;
                int nStops                 = 0; 
                int nMTBFDataError         = 0;
                int nStopRequests          = 0;
                int nWorkTime              = 0;
                int nShutdownRequests      = 0;
                string szBuildAtLastLogging         = "0";
                int nNewWorkTime = 0;
                int nNewCrashCount = 0;

                val = Registry.GetValue(MTBFREGKEY, "Starts", 0);
                if ((val != null) && (val is int))
                {
                    nStarts = (int)val;
                }

                val = Registry.GetValue(MTBFREGKEY, "Stops", 0);
                if ((val != null) && (val is int))
                {
                    // Starts minus stops is the number of sessions that never recorded a stop,
                    // used below as the crash count; e.g. 10 starts and 8 stops give 2.
                    nStops = nStarts - (int)val;
                }

                nStopRequests = nStops;
                val = Registry.GetValue(MTBFREGKEY, "StopRequests", 0);
                if ((val != null) && (val is int))
                {
                    nStopRequests = nStarts - (int)val;
                }

                // Sessions counted here reached a stop request but no stop; e.g. 10 starts, 7
                // stops and 8 stop requests give 3 - 2 = 1. A negative result, such as 8 stops and
                // 7 stop requests giving 2 - 3, is clamped to 0 and stop requests are set equal to
                // the unstopped count.
                nShutdownRequests = nStops - nStopRequests;
                if (nShutdownRequests < 0)
                {
                    nShutdownRequests = 0;
                    nStopRequests = nStops;
                }

                val = Registry.GetValue(MTBFREGKEY, "WorkTime", 0);
                if ((val != null) && (val is int))
                {
                    nWorkTime = (int)val;
                }

                // Baselines saved at the last written report; each reported figure is the current
                // counter minus its baseline.
                val = Registry.GetValue(MTBFREGKEY, "LastStartsReported", 0);
                if ((val != null) && (val is int))
                {
                    lastStartsReported = (int)val;
                }

                val = Registry.GetValue(MTBFREGKEY, "LastCrashsReported", 0);
                if ((val != null) && (val is int))
                {
                    lastCrashedReported = (int)val;
                }

                val = Registry.GetValue(MTBFREGKEY, "LastWorkReported", 0);
                if ((val != null) && (val is int))
                {
                    lastWorkReported = (int)val;
                }

                val = Registry.GetValue(MTBFREGKEY, "LastBuild", "0.0.0.0");
                if ((val != null) && (val is string))
                {
                    szBuildAtLastLogging = (string)val;
                }

                val = Registry.GetValue(MTBFREGKEY, "LastShutdownCrashesReported", 0);
                if ((val != null) && (val is int))
                {
                    lastShutdownCrashedReported = (int)val;
                }

                // Pending totals not yet cleared by MTBFReportDone; they grow with each report of
                // the same build.
                val = Registry.GetValue(MTBFREGKEY, "NextReportWorktime", 0);
                if ((val != null) && (val is int))
                {
                    nNewWorkTime = (int)val;
                }

                val = Registry.GetValue(MTBFREGKEY, "NextReportCrashes", 0);
                if ((val != null) && (val is int))
                {
                    nNewCrashCount = (int)val;
                }

                int nDataChanged = 0;
                // A new build forces a report and, further down, discards the pending totals.
                if (szBuild != szBuildAtLastLogging)
                    nDataChanged++;

                // A counter below its baseline marks the data as inconsistent and forces a report.
                if (nStops - lastCrashedReported < 0)
                    nMTBFDataError++;

                if (nWorkTime - lastWorkReported < 0)
                    nMTBFDataError++;

                // LastLogTime holds a date only, so this reaches a whole day once the start falls
                // on a later calendar date; e.g. last log on one day and a start at 08:00 the next
                // gives 1 day 8 hours.
                TimeSpan uptimeValue = myStartTime - LastLogTime;
                if ((uptimeValue.Days >= 1 )
                    || (nDataChanged > 0) || (nMTBFDataError > 0) )
                { 
                    // Stores the start date without its time, so the next daily report needs a
                    // later calendar date.
                    Registry.SetValue(MTBFREGKEY, "Update date", myStartTime.ToShortDateString());
                    ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, 
                        "MTBF Reporting with Build " + szBuild + ": " + (nStarts - lastStartsReported) + " Starts with "
                        + (nStops - lastCrashedReported) + " Crashs; WorkTime(min)=" + (nWorkTime - lastWorkReported) + " total WorkTime(min)=" + nWorkTime + "(Not Reported) :" + lastShutdownCrashedReported + "Shutdown Crashes\n");

                    ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS, "MTBF Data: " + szBuild + nStarts + " " + nStops + " " + lastStartsReported + " " + lastCrashedReported + " " + lastShutdownCrashedReported + " " + lastWorkReported + " \n");

                    // Lines are appended to a per-machine file in the dump folder; each holds the
                    // date, build, crash, work-minute and shutdown-crash differences, OS details
                    // and the raw counter and baseline pairs.
                    string sz2File = MiniDump.DumpPath + @"\" + Environment.MachineName + ".MTBF.txt";
                    StreamWriter sw = new StreamWriter(sz2File, true);
                    string outLine;

                    outLine = DateTime.Now.Month + "/" + DateTime.Now.Day + "/" + DateTime.Now.Year + " ## Build: " + szBuild + " Reported: " + (nStops - lastCrashedReported) + " Crashes "
                        + (nWorkTime - lastWorkReported) + " min Worktime " + (nShutdownRequests - lastShutdownCrashedReported) + " Shutdown Crashes ## " + BitOS + " Bit OS:" + Environment.OSVersion
                        + " ## Timezone: " + System.TimeZone.CurrentTimeZone.StandardName;



                    outLine += " ## " + nStops + "-" + lastCrashedReported + "/" + nWorkTime + "-" + lastWorkReported + "/" + nShutdownRequests + "-" + lastShutdownCrashedReported;
                    if (nDataChanged > 0)
                        outLine += " ## new Build";
                    if (nMTBFDataError > 0)
                        outLine += " ## Data Error";

                    sw.WriteLine(outLine);

                    sw.Close();

                    // Sets the Archive attribute and replaces any other attributes the file had.
                    File.SetAttributes(sz2File, FileAttributes.Archive); // archive

                    // A build change empties the pending totals, inconsistent data leaves them as
                    // they are, and otherwise this report's differences are added; e.g. 40 pending
                    // minutes plus a 25-minute difference give 65.
                    if (nDataChanged > 0)
                    {
                        nNewWorkTime = nNewCrashCount = 0; // not reported & different build
                    }
                    else if (nMTBFDataError == 0)
                    {
                         nNewWorkTime += (nWorkTime - lastWorkReported);
                         nNewCrashCount += (nStops - lastCrashedReported);
                    }

                    // Moves the baselines to the current counters, also after a data error, so the
                    // next report covers only what happens after this one.
                    lastStartsReported = nStarts;
                    lastCrashedReported = nStops;
                    lastShutdownCrashedReported = nShutdownRequests;
                    lastWorkReported = nWorkTime;

                    Registry.SetValue(MTBFREGKEY, "LastStartsReported", lastStartsReported);
                    Registry.SetValue(MTBFREGKEY, "LastCrashsReported", lastCrashedReported);
                    Registry.SetValue(MTBFREGKEY, "LastShutdownCrashesReported", lastShutdownCrashedReported);
                    Registry.SetValue(MTBFREGKEY, "LastWorkReported", lastWorkReported);
                    // Storing the build here keeps the next start with the same build from
                    // counting as a change.
                    Registry.SetValue(MTBFREGKEY, "LastBuild", szBuild);

                    Registry.SetValue(MTBFREGKEY, "NextReportWorktime", nNewWorkTime);
                    Registry.SetValue(MTBFREGKEY, "NextReportCrashes", nNewCrashCount);


                }
                else
                {
                    ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS,
                        "MTBF data (not logged) for Build " + szBuild + ": " + (nStarts - lastStartsReported) + " Starts with " + (nStops - lastCrashedReported)
                        + " Crashs; Current WorkTime(min)=" + (nWorkTime - lastWorkReported) + "; Total WorkTime(min)=" + nWorkTime 
                        + "; Shutdown Crashes (Not Reported) :" + (nShutdownRequests - lastShutdownCrashedReported) + "\n");
                }

                ResDebug.wPrintf((uint)AvbResDebugMessagewhen.AVB_RESDEBUG_ALWAYS, (uint)AvbResDebugMessageType.AVB_RESDEBUG_TOOLS,
                    "MTBF Pending Report Data, Worktime: " + nNewWorkTime + ", Crashes: " + nNewCrashCount + "\n");

            }
        }
    }
}
