/*
 * Checks for and shows messages fetched through a shared
 * Braveren.SmartMessage.CSmartMessageManager, either synchronously or with loading moved to a
 * worker thread. DoSmartMessageCheck stores its flags in static fields. InitSmartMessages then
 * decides whether a check should run, using settings, user prompts and the connection state, and
 * initialises the manager with the build number, product ID and MTBF data. LoadSmartMessages
 * fetches the messages and ShowSmartMessages presents them one by one in a SmartMessageDialog. A
 * non-forced check loads on a worker and posts display back to the caller's dispatcher, while
 * _bkg_check_active under _lockobj blocks overlapping checks until Release clears it.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Text;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.HelpTools
{
    public class SmartMessageManager
    {
        /// <summary>
        /// Result of DoSmartMessageCheck. NoCheck is returned both when initialisation declines and
        /// when a background check is still running.
        /// </summary>
        internal enum SmartMessageResult : int
        { 
            NoCheck,            // no check done
            NoMessages,         // no messages to send
            MessagesProcessed,  // there were messages to process
            Deferred            // background check in progress
        }

        /// <summary>
        /// This module and level pair is passed to every ResDebug call in this class.
        /// </summary>
        const uint DEBUG_MODULE_HELPTOOLS = 14;
        const uint DEBUG_LEVEL_SMARTMESSAGE = 7;

        /// <summary>
        /// These flags are copied from the latest accepted DoSmartMessageCheck call and read by the
        /// Init, Load and Show steps instead of parameters, because the worker thread's entry
        /// method takes none.
        /// </summary>
        static bool _force_message_check = false;
        static bool _show_updates = false;
        static bool _show_all_offers = false;
        static bool _show_training_messages = false;
        /// <summary>
        /// Set by LoadSmartMessages and used as the loop bound in ShowSmartMessages. It stays 0
        /// when loading fails, so nothing is shown.
        /// </summary>
        static uint _messages_found = 0; 
        /// <summary>
        /// Created lazily in InitSmartMessages and kept across checks until Shutdown releases it.
        /// </summary>
        static Braveren.SmartMessage.CSmartMessageManager _MyCSmartMessageManager = null;
        /// <summary>
        /// Dispatcher of the thread that started a background check. The worker posts the display
        /// step to it, and Release clears it.
        /// </summary>
        static Dispatcher _UiDispatcher = null;
        static readonly object _lockobj = new object();
        /// <summary>
        /// While this is true, DoSmartMessageCheck returns NoCheck at once; it is read and written
        /// under _lockobj.
        /// </summary>
        static Boolean _bkg_check_active = false;

    /// <summary>
    /// A forced check loads and shows the messages on the caller's thread before returning
    /// MessagesProcessed or NoMessages. Any other accepted check returns Deferred and finishes
    /// later on this thread's dispatcher.
    /// </summary>
    internal static SmartMessageResult DoSmartMessageCheck(bool force_check, bool show_updates, bool show_all_offers, bool show_training_messages)
        {
            SmartMessageResult result = SmartMessageResult.NoCheck;

            _messages_found = 0;

		    lock (_lockobj)
		    {
		        // Returns before the flag fields are overwritten, so the running check keeps its
		        // own settings.
		        if (_bkg_check_active)
    			    return result;
		    }

            _force_message_check = force_check;
            _show_updates = show_updates;
            _show_all_offers = show_all_offers;
            _show_training_messages = show_training_messages;

            if (InitSmartMessages())
            {
                if (_force_message_check)
                {
                    // a forced check is done synchronously
                    LoadSmartMessages();
                    // ShowSmartMessages counts dialogs actually shown. If every loaded message is
                    // an update and updates are hidden, the result is NoMessages.
                    result = ShowSmartMessages() > 0 ? SmartMessageResult.MessagesProcessed : SmartMessageResult.NoMessages;
                    Release();
                }
                else
                {
                    // start the background thread
                    lock (_lockobj)
                    {
                        // Captured on the calling thread so the dialogs are later created on that
                        // thread and not on the worker.
                        _UiDispatcher = Dispatcher.CurrentDispatcher;
                        Thread th = new Thread(new ThreadStart(SmartMessageCheckThread));
                        th.Priority = ThreadPriority.Normal;
                        th.Name = "SmartMessageCheckThread";
                        // A background thread does not keep the process alive if the application
                        // exits while loading.
                        th.IsBackground = true;
                        th.Start();
                        _bkg_check_active = true;
                        result = SmartMessageResult.Deferred;
                    }
                }
            }
            else
            {
                // Init declined, so Release resets the shared state that a background check would
                // otherwise clear.
                Release();
            }

            return result;
        }

        /// <summary>
        /// Runs on the worker. BeginInvoke queues the display step and returns without waiting for
        /// it.
        /// </summary>
        static void SmartMessageCheckThread()
        {
            LoadSmartMessages();
            _UiDispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(DoShowSmartMessages));
        }

        /// <summary>
        /// Runs on the dispatcher thread. Release at the end lets later calls start a new check.
        /// </summary>
        static void DoShowSmartMessages()
        {
            ShowSmartMessages();
            Release();
        }

        /// <summary>
        /// Ends a check. Until this runs, _bkg_check_active stays true and every
        /// DoSmartMessageCheck returns NoCheck.
        /// </summary>
        static void Release()
        {
            _UiDispatcher = null;
            lock (_lockobj)
            {
                _bkg_check_active = false;
            }
        }

        /// <summary>
        /// A check after Shutdown creates a fresh manager in InitSmartMessages.
        /// </summary>
        public static void Shutdown()
        {
            if (_MyCSmartMessageManager != null)
            {
                _MyCSmartMessageManager.Release();
                _MyCSmartMessageManager = null;
                ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::Shutdown\n");
            }
        }

        /// <summary>
        /// Returns true only when messages should be loaded. It may show message boxes and write
        /// settings, so it runs on the thread that called DoSmartMessageCheck.
        /// </summary>
        static Boolean InitSmartMessages()
        {
            bool load_smart_messages = false;
            bool manual_check = false;
            string pid = string.Empty;

            string title_str = StringTranslator.GetString("HelpTool.SmartMessageCaption");

            // Prefer to use auto-update service
            var settings = PublicInterface.Get<ISettings>();
            // The interval test and the Yes/No prompt apply only to a non-forced check when the
            // AutoUpdateCheck setting (default true) is off.
            if(!_force_message_check &&
                !settings.ReadSettingBool("SmartMessage", "AutoUpdateCheck", true))
            {
                var update_check_time = settings.ReadSettingString("SmartMessage", "LastUpdateCheck", "");
                if (!string.IsNullOrEmpty(update_check_time))
                {
                    DateTime nextCheck;
                    // An empty or unparsable stored date skips the interval test and goes straight
                    // to the prompt.
                    if (DateTime.TryParse(update_check_time, out nextCheck))
                    {
                        DateTime nowCheck = DateTime.Now;
                        // Example: a last check stored 10 days ago with the default interval of 30
                        // gives ts.Days 10, which is below 30, so no check runs. At 30 or more
                        // days the user is asked.
                        TimeSpan ts = nowCheck.Subtract(nextCheck);
                        int interval = settings.ReadSettingInt("SmartMessage", "UpdateCheckInterval", 30);
                        if (interval == 0)
                        {
                            // Never check for updates
                            return false;
                        }

                        if (ts.Days < interval)
                        {
                            // too early to check
                            return false;
                        }
                    } 
                }

                var question = StringTranslator.GetString("HelpTool.UpdateCheckPrompt") + "\n\n" +
                                StringTranslator.GetString("HelpTool.Internet");

                // Prompt user
                var answer =
                    BraverenMessageBox.Show(Application.Current.MainWindow,
                                            question,
                                            title_str,
                                            MessageBoxButton.YesNo);

                // Written whether the answer is Yes or No, so a refusal also restarts the
                // interval.
                settings.WriteSettingString("SmartMessage", "LastUpdateCheck", DateTime.Now.ToShortDateString());

                if (answer == MessageBoxResult.No)
                {
                    // User declined check
                    return false;
                }

                // Records that the user already agreed to go online, which suppresses the second
                // connection prompt below.
                manual_check = true;
            }

            // The product ID comes from a CPixie instance that is initialised and freed around
            // this single call.
            Braveren.Pixie.CPixie pixie = new Braveren.Pixie.CPixie();
            pixie.PixieInit();
            pixie.GetProductID(ref pid);
            pixie.PixieFree();

            if (_MyCSmartMessageManager == null)
            {
                _MyCSmartMessageManager = new Braveren.SmartMessage.CSmartMessageManager();
            }

            if (_MyCSmartMessageManager != null)
            {
                // Parsed into major, minor, build and revision for Init. Components missing from
                // the string come through System.Version as -1.
                String build_no = "0";
                Braveren.Pixie.CPixie.GetBuildNumber(ref build_no);
                System.Version build = new System.Version(build_no);

                // The trace text is built only when this module and level are active.
                if (ResDebug.Is_wPrintf_User_Level_Active(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE))
                {
                    // Starts with ", " so the flags follow the PID in the trace, for example ",
                    // force-check, update ".
                    StringBuilder msg = new StringBuilder(", ", 50);
                    if (_force_message_check)
                        msg.Append("force-check, ");
                    if (_show_updates)
                        msg.Append("update ");
                    if (_show_all_offers)
                        msg.Append("offers ");
                    if (_show_training_messages)
                        msg.Append("training");
                    build_no.Trim();
                    ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::InitSmartMessages - version " + build_no + ", PID " + pid + msg.ToString() + "\n");
                }

                // MTBF
                int mtbfInterval, mtbfCrashCount;
                // Init receives 60 times the interval, for example 90 becomes 5400, along with the
                // crash count.
                MTBFTools.GetMTBFData(out mtbfInterval, out mtbfCrashCount);								
                // If Init fails, load_smart_messages stays false and no loading happens.
                if (_MyCSmartMessageManager.Init(
                    1,                   //application type
                    build.Major,
                    build.Minor,
                    build.Build,
                    build.Revision,
                    60 * mtbfInterval,   //no. of seconds since last time application is launched
                    mtbfCrashCount,    //no. of times the application is crashed
                    pid
                    ))
                {
                    // if this is a forced message check (i.e. not an automatic update check) then make sure we have a valid internet connection
                    bool check_all_messages = _force_message_check || _show_training_messages;
                    // Forced and training checks bypass MessageCheckRequired; otherwise the
                    // manager decides whether a check is due.
                    load_smart_messages = check_all_messages || _MyCSmartMessageManager.MessageCheckRequired();
                    if (load_smart_messages)
                    {
                        // check whether internet online
                        bool online = _MyCSmartMessageManager.InternetOnline();

                        // When offline and the user has not already agreed above, the user is
                        // asked once. A forced check's prompt names offers or updates, and other
                        // checks reuse the update prompt.
                        if(!online && !manual_check)
                        {
                            string offline_msg = _force_message_check
                                                    ? StringTranslator.GetString(_show_all_offers
                                                                                        ? "HelpTool.InternetOffers"
                                                                                        : "HelpTool.InternetUpdates")
                                                    : StringTranslator.GetString("HelpTool.UpdateCheckPrompt");

                            var question = offline_msg + "\n\n" +
                                            StringTranslator.GetString("HelpTool.Internet");
                            
                            // Prompt the user if the internet connection was not found and it was not a manual check
                            var answer =    BraverenMessageBox.Show(Application.Current.MainWindow,
                                                                    question,
                                                                    title_str,
                                                                    MessageBoxButton.OKCancel);

                            if(answer != MessageBoxResult.OK)
                            {
                                load_smart_messages = false;
                                ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::InitSmartMessages - user declined to connect to Internet - no check done\n");
                            }
                        }

                        // Reached when offline and the user either pressed OK or had already
                        // agreed. GoOnline must succeed and InternetOnline must then confirm the
                        // connection.
                        if(load_smart_messages && !online)
                        {
                            // Attempt to go on-line
                            online = _MyCSmartMessageManager.GoOnline() && _MyCSmartMessageManager.InternetOnline();
                            if (!online)
                            {
                                string noInternetMsg = StringTranslator.GetString("HelpTool.NoInternet");

                                // Notify the user that it wasn't found
                                BraverenMessageBox.Show(Application.Current.MainWindow,
                                                        noInternetMsg,
                                                        title_str,
                                                        MessageBoxButton.OK);

                                ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::InitSmartMessages - Internet connection not available - no check done\n");
                            }
                            // Without a connection the result becomes false after the user has
                            // been told.
                            load_smart_messages = online;
                        }
                    }
                    else // !load_smart_messages
                    {
                        ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::InitSmartMessages - message check criteria not met - no check done\n");
                    }
                }
            }

            return load_smart_messages;
        }

        /// <summary>
        /// Fetches messages using the stored flags. On success it records MessageCount and calls
        /// MTBFReportDone; on failure the count stays 0. It runs on the worker for background
        /// checks and on the caller's thread for forced ones.
        /// </summary>
        static uint LoadSmartMessages()
        {
            _messages_found = 0;

            if (_MyCSmartMessageManager != null)
            {
                if (_MyCSmartMessageManager.LoadMessages(_force_message_check, _show_all_offers, _show_training_messages))
                {
                    // MTBF - reset crash counter
                    _messages_found = (uint)_MyCSmartMessageManager.MessageCount;
                    MTBFTools.MTBFReportDone();
                }

                ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::LoadSmartMessages - loaded " + _messages_found + " messages \n");
            }

            return _messages_found;
        }

        /// <summary>
        /// Show available messages.
        /// </summary>
        static uint ShowSmartMessages()
        {
            // Counts dialogs that closed normally. In a forced check this count decides between
            // MessagesProcessed and NoMessages.
            uint shown = 0;

            if (_MyCSmartMessageManager != null)
            {
                // Walks indices 0 to _messages_found - 1 in order and stops at the first message
                // the user chooses to view, so one check opens at most one page.
                for (int i = 0; i < _messages_found; i++)
                {
                    Braveren.SmartMessage.CSmartMessage msg = _MyCSmartMessageManager.get_Message(i);
                    Braveren.SmartMessage.MessageDisposition disposition = Braveren.SmartMessage.MessageDisposition.Postpone;

                    ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::ShowSmartMessages: " + msg.Type + " message \n");
                    ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "    URL: " + msg.MessageURL + " \n");
                    ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "    Page: " + msg.PageURL + " \n");

                    // only show if we're either showing updates OR this is not an update message
                    if (_show_updates || msg.Type != Braveren.SmartMessage.MessageType.Update)
                    {
                        // The dialog starts with disposition View, so closing it other than
                        // through its buttons, for example with the title-bar close, still reports
                        // View.
                        MySmartMessage.SmartMessageDialog dlg = new MySmartMessage.SmartMessageDialog(msg.MessageURL);

                        try
                        {
                            dlg.Owner = Application.Current.MainWindow;
                            dlg.ShowDialog();

                            shown++;
                            disposition = dlg.Disposition;
							// The disposition is recorded with the manager only when the dialog
							// completes. After an exception nothing is recorded for that index.
							_MyCSmartMessageManager.SetMessageDisposition(i, dlg.Disposition);
              
                            ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "SmartMessageManager::ShowSmartMessages: user chose to " + dlg.Disposition + " message \n");
                        }
                        catch (Exception)
                        {
                            // Calls SmartMessageDialog's own Close, which clears the page source
                            // before closing.
                            dlg.Close();

                            // suppress the message if anything went wrong
                            disposition = Braveren.SmartMessage.MessageDisposition.Postpone;
                            ResDebug.wPrintf(DEBUG_MODULE_HELPTOOLS, DEBUG_LEVEL_SMARTMESSAGE, "DoSmartMessageCheck: exception occurred during message display - message ignored\n");
                        }

                        // if they chose to go, we exit the loop so as to handle only one message at a time
                        if (disposition == Braveren.SmartMessage.MessageDisposition.View)
                        {
                            // Update pages open in the default browser. Other pages open in a
                            // modal EstoreWindow, which treats PageURL as a link key or a URI.
                            if(msg.Type == Braveren.SmartMessage.MessageType.Update)
                            {
                                HelpToolsCommands.OpenLinkInDefaultBrowser(msg.PageURL);
                            }
                            else
                            {
                                // Show the eStore dialog with this URL
                                EstoreWindow store_dlg = new EstoreWindow(msg.PageURL);
                                store_dlg.ShowDialog();
                            }
                            break;
                        }
                    }
                }
            }

            return shown;
        }



    }
}
