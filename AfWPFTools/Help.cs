/*
 * Attaches help behaviour to elements and manages one shared help window. Setting Topic or
 * HelpCaption on an element binds the standard Help command there, and that command opens the web
 * user guide with a language code taken from the registry. ShowF1Help instead walks up from an
 * element to the nearest Topic, then creates or reuses the single static help window, ties it to
 * the element's window, and saves its bounds when it closes. The static constructor works out the
 * help folder and hooks application activation, so the window is topmost only while the
 * application is active.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Braveren.AppFramework.WPF
{
    public class Help : DependencyObject
    {
        private const uint DebugCategory = 201;
        private const uint DebugLevel = 25;

        /// <summary>
        /// Registry key fragment under the local machine SOFTWARE hive that GetLanguage reads the
        /// language ID from.
        /// </summary>
        private static string BraverenStudioRegPath = "Braveren\\Studio 20";
        /// <summary>
        /// Computed once in the static constructor and replaceable through DefaultHelpFolder.
        /// </summary>
        private static string _helpfolder = "";

        public static string DefaultHelpFolder { get { return _helpfolder; } set { _helpfolder = value; } }

        static Help()
        {
            // set up onactivate handlers to make sure that help window pops up in front of other application windows
            try
            {
                _helpfolder = AppDomain.CurrentDomain.BaseDirectory;
                // When the base directory ends in a backslash, this first cut only drops that
                // trailing backslash and the second drops the last folder; for example
                // C:\App\bin64\ becomes C:\App\bin64 and then C:\App.
                int i = _helpfolder.LastIndexOf('\\');             // remove bin64 or bin32
                _helpfolder = _helpfolder.Remove(i);
                i = _helpfolder.LastIndexOf('\\');                 // remove MediaWindow
                _helpfolder = _helpfolder.Remove(i);
                // The culture-specific subfolder is used only if it holds the expected .chm file;
                // otherwise en-US is used.
                if (File.Exists(_helpfolder + "\\Help\\"+CultureInfo.CurrentUICulture.Name + "\\studio.chm"))
                {
                    _helpfolder = _helpfolder + "\\Help\\"+CultureInfo.CurrentUICulture.Name;
                }
                else
                {
                    _helpfolder = _helpfolder + "\\Help\\en-US";       // add Help folder
                }

                // make sure help is shown on top of an app
                if (Application.Current != null)
                {
                    // Without a current Application no handlers are hooked, and the help window's
                    // Topmost is never toggled.
                    Application.Current.Activated += OnAppActivated;

                    Application.Current.Deactivated += OnAppDectivated;
                }


            }
            catch (Exception e)
            {
                // Any failure here leaves _helpfolder at whatever value it had reached.
                Console.WriteLine("Help ctor: EXCEPTION " + e.Message);
            }

        }

        /// <summary>
        /// The default "not set" serves as a marker: DoShowF1Help keeps climbing to parents while
        /// it reads this value.
        /// </summary>
        public static readonly DependencyProperty TopicProperty =
            DependencyProperty.RegisterAttached("Topic", typeof(string), typeof(Help),
            new FrameworkPropertyMetadata("not set", FrameworkPropertyMetadataOptions.None, SetupHelpBinding
            )
        );

        /// <summary>
        /// Default caption "Help" becomes the help window title when no caption is set up the tree.
        /// </summary>
        [Localizability(LocalizationCategory.Title)]
        public static readonly DependencyProperty HelpCaptionProperty =
            DependencyProperty.RegisterAttached("HelpCaption", typeof(string), typeof(Help),
            new FrameworkPropertyMetadata("Help", FrameworkPropertyMetadataOptions.None, SetupHelpBinding
            )
        );

        public static void SetTopic(DependencyObject element, string value)
        {
            // A null element or value is ignored, so the topic cannot be cleared through this
            // setter.
            if (element == null || value == null)
                return;

            element.SetValue(TopicProperty, value);
        }

        public static string GetTopic(DependencyObject element)
        {
            if (element == null)
                return null;

            return (string)element.GetValue(TopicProperty);
        }

        public static void SetHelpCaption(DependencyObject element, string value)
        {
            if (element == null || value == null)
                return;

            element.SetValue(HelpCaptionProperty, value);
        }

        public static string GetHelpCaption(DependencyObject element)
        {
            if (element == null)
                return null;

            return (string)element.GetValue(HelpCaptionProperty);
        }

        /// <summary>
        /// Runs when Topic or HelpCaption changes, and adds an input binding and a command binding
        /// for ApplicationCommands.Help to the element, using the first gesture registered on that
        /// command.
        /// </summary>
        public static void SetupHelpBinding(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;

            if (element == null)
                return;

            InputBinding ib = new InputBinding(ApplicationCommands.Help, ApplicationCommands.Help.InputGestures[0]);
            element.InputBindings.Add(ib);

            CommandBinding cbhelp = new CommandBinding(ApplicationCommands.Help, HelpCmdExecuted);
            element.CommandBindings.Add(cbhelp);
        }

        /// <summary>
        /// Ignores the target and its Topic, and always opens the user guide link.
        /// </summary>
        private static void HelpCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            ShowF1Help_UserManual();
        }


        /// <summary>
        /// this method opens the Studio User's Guide through a web link
        /// </summary>
        public static void ShowF1Help_UserManual()
        {
            string helppath = "http://redirect.studio.example/link?PROD=176&type=learn";
            // GetLanguage supplies the three-letter language code appended to the link.
            helppath = helppath + "&lang=" + GetLanguage();
            try
            {
                // Process.Start with a link opens it in the shell's default handler; if that
                // throws, a translated error box shows the link so the user can open it by hand.
                Process.Start(helppath);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + helppath;
                BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }

        }

        public static string GetLanguage()
        {
            const string DefaultLang = "ENU";
            string szLanguage = DefaultLang;

            // The " " default is returned when the value is missing, and a missing key yields
            // null; neither is an int, so both fall back to ENU.
            object langKey = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + BraverenStudioRegPath + "\\Install", "Language ID", " ");

            if (langKey != null && langKey is int)
            {
                // Each listed ID maps to the code given on its case label. The ENU group and any
                // unlisted ID leave szLanguage at ENU.
                switch ((int)langKey)
                {
                    //============================================================
                    // Language         ID Code     ID Value
                    //
                    // English(Australia)   en-au   3081
                    // English(New Zeala)   en-nz   5129
                    // English(Canada)      en-ca   4105
                    // English(UK)          en-gb   2057
                    // French(Canada)       fr-ca   3084

                    case 1030: //DAN
                        szLanguage = "DAN"; break;
                    case 1031: //DEU
                        szLanguage = "DEU"; break;
                    case 1029: //CSY
                        szLanguage = "CSY"; break;
                    case 1034: //ESN
                        szLanguage = "ESN"; break;
                    case 1035: //FIN
                        szLanguage = "FIN"; break;
                    case 1036: //FRA
                        szLanguage = "FRA"; break;
                    case 1040: //ITA
                        szLanguage = "ITA"; break;
                    case 1041: //JPN
                        szLanguage = "JPN"; break;
                    case 1043: //NLD
                        szLanguage = "NLD"; break;
                    case 1045: //PLK
                        szLanguage = "PLK"; break;
                    case 1049: //RUS
                        szLanguage = "RUS"; break;
                    case 1053: //SVE
                        szLanguage = "SVE"; break;

                    case 1033: //ENU
                    case 1032:
                    case 1037:
                    case 1038:
                    case 1039:
                    case 1042:
                    case 1044:
                    case 1046:
                    case 1047:
                    case 1048:
                        // All languages that are not defined above are exported as English document.
                        szLanguage = "ENU"; break;
                }
            }

            return szLanguage;
        }


        public static void ShowF1Help(FrameworkElement input)
        {
            // Deferred to ApplicationIdle so the lookup runs after pending input and layout work;
            // a null element or a missing dispatcher runs it inline instead.
            if (input != null && input.Dispatcher != null)
                input.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action<FrameworkElement>(DoShowF1Help), input);
            else
                DoShowF1Help(input);
        }

        private static void DoShowF1Help(FrameworkElement input)
        {
            if (input == null)
                return;

            ResDebug.wPrintf(DebugCategory, DebugLevel, "Help.ShowF1Help: Element=" + input.Name + "\n");
            string topic = "not set";
            string title = "Help";
            // Climbs visual parents until an element has a Topic other than the default. The title
            // is taken from the same element as the topic.
            while (topic == "not set" && input != null)
            {
                if (input != null)
                {
                    topic = GetTopic(input);
                    title = GetHelpCaption(input);      // returns "Help" if not set
                    if (String.IsNullOrEmpty(topic) || topic == "not set")
                    {
                        input = VisualTreeHelper.GetParent(input) as FrameworkElement;
                    }
                }
            }

            // first check if help is already present with the same Title and topic
            if (_HelpWindow != null && _HelpWindow.Title == title && _HelpWindow.Topic == topic)
                return;

            // A null result from HelpWindow.GetInfoString means nothing is shown for this topic.
            string datatopic = HelpWindow.GetInfoString(topic);
            if (datatopic == null)
                return;

            // find the window that contains the element
            Window owner = FindHelpWindowOwner(input);
            // No enclosing Window, including the case where the climb ran off the tree, means no
            // help is shown.
            if (owner == null)
                return;

            ResDebug.wPrintf(DebugCategory, DebugLevel, "Help.ShowF1Help: topic=" + topic + "\n");
            // close help window if current owner differs
            if (_HelpWindow != null && _HelpWindow.Owner != owner && _HelpWindow.Owner != null)
                CloseF1Help();

            // Reached after the window was closed because of an owner change, or when it was never
            // opened.
            if (_HelpWindow == null)
                CreateF1Help();

            // if we can attach to main window, do so!
            if (owner == System.Windows.Application.Current.MainWindow)
                _HelpWindow.Owner = owner;

            // navigate
            ResDebug.wPrintf(DebugCategory, DebugLevel, "Help.ShowF1Help: navigate to " + topic + "\n");
            try
            {
                // Setting Topic performs the navigation; an exception here is only logged, and the
                // window stays open.
                _HelpWindow.Title = title;
                _HelpWindow.Topic = topic;
            }
            catch (Exception)
            {
                ResDebug.wPrintf(DebugCategory, DebugLevel, "Help.ShowF1Help: Exception while loading content control:\n");
            }
            ResDebug.wPrintf(DebugCategory, DebugLevel, "Help.ShowF1Help: done \n");

        }


        public static void CreateF1Help()
        {
            ResDebug.wPrintf(DebugCategory, DebugLevel, "Help.CreateF1Help: Create help window\n");
            _HelpWindow = new HelpWindow();
            _HelpWindow.Closing += HelpWindowClosing;
            _HelpWindow.Closed += HelpWindowClosed;
            // The first time, the window is aligned to the main window's top right: with main Left
            // 100, ActualWidth 1200 and help Width 400, Left becomes 900. Later openings restore
            // the saved bounds. This needs Application.Current.MainWindow.
            if (!WindowSettings.SettingsExist("HelpWindow"))
            {
                _HelpWindow.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth - _HelpWindow.Width;
                _HelpWindow.Top = Application.Current.MainWindow.Top;
            }
            else
            {
                WindowSettings.RestoreWindowBounds(_HelpWindow, "HelpWindow", true);
            }
            ResDebug.wPrintf(DebugCategory, DebugLevel, "Help.CreateF1Help: Show help window\n");
            _HelpWindow.Show();
        }

        public static void CloseF1Help()
        {
            if (_HelpWindow != null)
            {
                // Close raises Closing, which saves the bounds and clears the field; the field is
                // cleared again below in case Close does not run.
                _HelpWindow.Close();
            }
            _HelpWindow = null;
        }

        private static void HelpWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // if the window is closed, we store the size and position to the user settings
            WindowSettings.SaveWindowBounds(_HelpWindow, "HelpWindow", true);
            // Cleared only after saving, because SaveWindowBounds reads _HelpWindow.
            _HelpWindow = null;
        }

        private static void HelpWindowClosed(object sender, EventArgs e)
        {
            _HelpWindow = null;             // fail safe
        }

        private static HelpWindow _HelpWindow;
        static public Window Window { get { return _HelpWindow; } }


        /// <summary>
        /// True from CreateF1Help until the window closes or CloseF1Help runs.
        /// </summary>
        public static bool HelpWindowVisible
        {
            get { return _HelpWindow != null; }
        }


        /// <summary>
        /// An unowned help window adopts the element's window. If a different window already owns
        /// it, the help window is closed and reopened for the element through the deferred
        /// ShowF1Help path.
        /// </summary>
        public static bool SetHelpWindowOwner(FrameworkElement f)
        {
            if (_HelpWindow == null)
                return false;

            Window owner = FindHelpWindowOwner(f);
            if (owner == null)
                return false;

            if (_HelpWindow.Owner == null)
                _HelpWindow.Owner = owner;

            // if the owners are different, we close and re-open with the new topmost window
            if (_HelpWindow.Owner != owner)
            {
                CloseF1Help();
                ShowF1Help(f);

            }

            return true;
        }


        private static Window FindHelpWindowOwner(DependencyObject d)
        {
            // find the window that contains the element
            while (d != null && !(d is Window))
                d = VisualTreeHelper.GetParent(d);

            // Null when the visual ancestors of the element include no Window.
            return (d as Window);
        }

        // This code makes sure that the app's help window appears on top of our app
        private static void OnAppActivated(object sender, EventArgs e)
        {
            if (_HelpWindow != null)
                _HelpWindow.Topmost = true;
        }
        /// <summary>
        /// Topmost is dropped while the application is inactive, so the help window stays above
        /// this application's windows but not above other applications.
        /// </summary>
        private static void OnAppDectivated(object sender, EventArgs e)
        {
            if (_HelpWindow != null)
                _HelpWindow.Topmost = false;
        }





    }
}
