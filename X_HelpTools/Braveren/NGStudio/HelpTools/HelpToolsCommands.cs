/*
 * Holds the static commands behind the application's help and product menu: each public
 * ModelCommand property returns a command built at type initialization from a pair of private Exec
 * and CanExec methods. Link commands hand a URL to the shell and show a localized error box when
 * that fails. Licensing commands go through ShowPixieDialog, which caches one IPixieHandler and
 * records the requested dialog type so that OnPixieDialogClosed can react when the dialog closes.
 * Help commands start a separate viewer process tracked in a static field, and the nested
 * ExtendToolTipHelper keeps the extended-tooltip switch in step with settings and the tooltip
 * control.
 */
#pragma warning disable 1591
#region Using...

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AboutBox;
using Braveren;
using Braveren.PassportBox;
using Braveren.Pixie;
using Braveren.NGStudio.ElromexTools;
using MyFirstTimeUsage;

#endregion

namespace Braveren.NGStudio.HelpTools
{
    public class HelpToolsCommands
    {
        #region Member Variables

        /// <summary>
        /// Key under which the message box keeps its don't-ask-again answer for the
        /// extended-tooltip prompt; AskDontAskAgain passes it to Show, and the
        /// IsEnabledExtendedToolTips setter clears it when tooltips are turned back on.
        /// </summary>
        private static string _extendedToolTipsDontAskAgainId = "extendedToolTipsDontAskAgain";
        /// <summary>
        /// Name of the settings key, in the HelpTools section, that the IsEnabledExtendedToolTips
        /// getter reads and ToggleExtendedTooltipModeCommandExecute writes; the stored value is
        /// used directly as the enabled flag.
        /// </summary>
        private static string IsEnabledExtendedToolTipsSetting = "IsDisabledExtendedToolTips";

        /// <summary>
        /// Each command pairs an Exec method with its CanExec method and is created once, when the
        /// type is initialized; the forum and social-page commands pass null for CanExec.
        /// </summary>
        static ModelCommand _showAboutCmd = new ModelCommand(ShowAboutExec,ShowAboutCanExec);
        static ModelCommand _showOnlineTrainingCmd = new ModelCommand(ShowOnlineTrainingExec, ShowOnlineTrainingCanExec);
        static ModelCommand _showSupportCmd = new ModelCommand(ShowSupportExec, ShowSupportCanExec);
        static ModelCommand _studioForumsCmd = new ModelCommand(StudioForumsExec, null);
        static ModelCommand _showOnlineStoreCmd = new ModelCommand(ShowOnlineStoreExec, ShowOnlineStoreCanExec);
        static ModelCommand _showRegisterProductCmd = new ModelCommand(ShowRegisterProductExec, ShowRegisterProductCanExec);
        static ModelCommand _showTrialToPlusCmd = new ModelCommand(ShowTrialToPlusExec, ShowTrialToPlusCanExec);
        static ModelCommand _showStudioToPlusCmd = new ModelCommand(ShowStudioToPlusExec, ShowStudioToPlusCanExec);
        static ModelCommand _showPlusToUltimateCmd = new ModelCommand(ShowPlusToUltimateExec, ShowPlusToUltimateCanExec);
        static ModelCommand _showUnlockStoreCmd = new ModelCommand(ShowUnlockStoreExec, ShowUnlockStoreCanExec);
        static ModelCommand _studioOnFaceBookCmd = new ModelCommand(StudioOnFaceBookExec, null);
        static ModelCommand _showPurchaseActivationKeysCmd = new ModelCommand(PurchaseActivationKeysExec, PurchaseActivationKeysCanExec);
        static ModelCommand _showViewActivationKeysCmd = new ModelCommand(ViewActivationKeysExec, ViewActivationKeysCanExec);
        static ModelCommand _showEnterActivationKeysCmd = new ModelCommand(EnterActivationKeysExec, EnterActivationKeysCanExec);
        static ModelCommand _showRegenerateActivationKeysCmd = new ModelCommand(RegenerateActivationKeysExec, RegenerateActivationKeysCanExec);
        static ModelCommand _showActivateAllCodecsCmd = new ModelCommand(ActivateAllCodecsExec, ActivateAllCodecsCanExec);
        static ModelCommand _showPassportCmd = new ModelCommand(ShowPassportExec, ShowPassportCanExec);
        static ModelCommand _autoSmartMessageCheckCmd = new ModelCommand(AutoSmartMessageCheckExec, AutoSmartMessageCheckCanExec);
        static ModelCommand _showSmartMessageCmd = new ModelCommand(ShowSmartMessageExec, ShowSmartMessageCanExec);
        static ModelCommand _showSmartMessageOffersCmd = new ModelCommand(ShowOfferMessageExec, ShowOfferMessageCanExec);
        static ModelCommand _showLoadSampleMovieCmd = new ModelCommand(ShowLoadSampleMovieExec, ShowLoadSampleMovieCanExec);
        static ModelCommand _showFirstTimeUsageCmd = new ModelCommand(ShowFirstTimeUsageExec, ShowFirstTimeUsageCanExec);
        static ModelCommand _showGuidedTourCmd = new ModelCommand(ShowGuidedTourExec, ShowGuidedTourCanExec);
        static ModelCommand _showUserManualCmd = new ModelCommand(ShowUserManualExec, ShowUserManualCanExec);
        static ModelCommand _showContextHelp = new ModelCommand(ShowContextHelpExec, ShowContextHelpCanExec);
        static ModelCommand _showExternalHelp = new ModelCommand(ShowExternalHelpExec, ShowExternalHelpCanExec);
        static ModelCommand _showExternalTutorial = new ModelCommand(ShowExternalTutorialExec, ShowExternalTutorialCanExec);

        /// <summary>
        /// Type of the dialog most recently requested through ShowPixieDialog; OnPixieDialogClosed
        /// reads it to decide whether the dialog that just closed was an upgrade.
        /// </summary>
        static PixieDialogType _PixieDialogType = PixieDialogType.Info;
        /// <summary>
        /// Cached licensing handler, resolved on first use; it stays null until PublicInterface can
        /// supply one, so the close handler is subscribed at most once.
        /// </summary>
        static IPixieHandler _PixieHandler = null;

        /// <summary>
        /// Viewer process started by the last ShowExternalHelpExec call; CloseExternalHelpViewer
        /// releases it and sets the field back to null.
        /// </summary>
        static Process _externalhelpProcess = null;

        /// <summary>
        /// Created during static initialization, so its constructor registers the don't-ask-again
        /// handler with LinkedToolTipEx as soon as this class is first used.
        /// </summary>
        static ExtendToolTipHelper _helpLinkInstance = new ExtendToolTipHelper();

        #endregion

        #region Properties

        /// <summary>
        /// Public command properties return the shared static instances, so every caller and
        /// binding gets the same command object.
        /// </summary>
        public static ModelCommand ShowAbout { get { return _showAboutCmd; } }


        public static ModelCommand ShowOnlineTraining { get { return _showOnlineTrainingCmd; } }

        static bool ShowOnlineTrainingCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// Process.Start with a URL lets the shell open it with its default handler; any exception
        /// is caught and replaced by a localized error box with the URL appended after a colon. The
        /// support, forum, social-page and user-manual commands repeat this pattern, each with its
        /// own fixed address.
        /// </summary>
        static void ShowOnlineTrainingExec(object param)
        {
            string url = "http://www.studio-vendor.example/apps/tutorials/studio16/BC-Vendor-EN.html?@videoList.featured=0&position=0";
            try
            {
                Process.Start(url);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + url;
                Braveren.AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }



        public static ModelCommand ShowSupport { get { return _showSupportCmd; } }

        static bool ShowSupportCanExec(object param)
        {
            return true;
        }

        static void ShowSupportExec(object param)
        {
            string url = "http://go.studio-vendor.example/support";
            try
            {
                Process.Start(url);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + url;
                Braveren.AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }

        public static ModelCommand StudioForums { get { return _studioForumsCmd; } }

        static void StudioForumsExec(object param)
        {
            string url = "http://forums.studio-vendor.example/forums/242/ShowForum.aspx";
            try
            {
                Process.Start(url);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + url;
                Braveren.AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }

        public static ModelCommand ShowOnlineStore { get { return _showOnlineStoreCmd; } }

        static bool ShowOnlineStoreCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// The shop link goes through the shared helper instead of repeating the try/catch inline.
        /// </summary>
        static void ShowOnlineStoreExec(object param)
        {
            OpenLinkInDefaultBrowser("http://go.studio-vendor.example/shop/overview");
        }

        /// <summary>
        /// Shared link opener, also reachable from elsewhere in the assembly; a failed launch does
        /// not propagate, because any exception from Process.Start is caught and shown to the user
        /// together with the URL.
        /// </summary>
        internal static void OpenLinkInDefaultBrowser(string URL)
        {
            try
            {
                Process.Start(URL);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + URL;
                BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The handler is resolved and subscribed only on the first successful lookup; if
        /// PublicInterface returns null, the call does nothing and the next call tries again. The
        /// type is stored before the dialog opens, because the close event reports only success and
        /// must be matched to the dialog it belongs to.
        /// </summary>
        static void ShowPixieDialog(PixieDialogType dialog)
        {
            if (_PixieHandler == null)
            {
                _PixieHandler = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
                if (_PixieHandler == null)
                    return;
                else
                    _PixieHandler.PixieDialogClosed += OnPixieDialogClosed;
            }

            _PixieDialogType = dialog;
            _PixieHandler.ShowPixieDialog(_PixieDialogType);
        }

        /// <summary>
        /// Reacts only to upgrade dialogs and reads the SKU and trial days at the moment of
        /// closing. For a Trial SKU, success shows the trial-upgraded box; failure with TrialDays
        /// at 0 shows the expired box, which also shuts the application down; failure with days
        /// left shows nothing. For any other SKU, only success gets a message.
        /// </summary>
        private static void OnPixieDialogClosed(bool Success)
        {
            if (_PixieDialogType == PixieDialogType.UpgradeSKU)
            {
                if (_PixieHandler.SKU == PixieSKUCode.Trial)
                {
                    if (Success)
                        ShowTrialUpgradedMessageBox();
                    else if (_PixieHandler.TrialDays == 0)
                        ShowTrialExpiredMessageBox();
                }
                else if (Success)
                    ShowStudioUpgradedMessageBox();
            }
        }

        public static ModelCommand ShowRegisterProduct { get { return _showRegisterProductCmd; } }

        static bool ShowRegisterProductCanExec(object param)
        {
            return true;
        }

        static void ShowRegisterProductExec(object param)
        {
            ShowPixieDialog(PixieDialogType.Product);
        }

        public static ModelCommand ShowStudioToPlus { get { return _showStudioToPlusCmd; } }

        /// <summary>
        /// The three upgrade commands are each enabled only for their matching SKU (Studio, Plus or
        /// Trial) and are disabled when no handler is registered. All three open the same
        /// UpgradeSKU dialog, so the close handler tells the outcomes apart by SKU.
        /// </summary>
        static bool ShowStudioToPlusCanExec(object param)
        {
            IPixieHandler Pixie = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
            if (Pixie == null)
                return false;
            else
                return Pixie.SKU == PixieSKUCode.Studio;
        }

        static void ShowStudioToPlusExec(object param)
        {
            ShowPixieDialog(PixieDialogType.UpgradeSKU);
        }

        public static ModelCommand ShowPlusToUltimate { get { return _showPlusToUltimateCmd; } }

        static bool ShowPlusToUltimateCanExec(object param)
        {
            IPixieHandler Pixie = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
            if (Pixie == null)
                return false;
            else
                return Pixie.SKU == PixieSKUCode.Plus;
        }

        static void ShowPlusToUltimateExec(object param)
        {
            ShowPixieDialog(PixieDialogType.UpgradeSKU);
        }

        public static ModelCommand ShowTrialToPlus { get { return _showTrialToPlusCmd; } }

        static bool ShowTrialToPlusCanExec(object param)
        {
            IPixieHandler Pixie = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
            if (Pixie == null)
                return false;
            else
                return Pixie.SKU == PixieSKUCode.Trial;
        }

        static void ShowTrialToPlusExec(object param)
        {
            ShowPixieDialog(PixieDialogType.UpgradeSKU);
        }

        /// <summary>
        /// Shown after a Trial SKU finishes the upgrade dialog with success.
        /// </summary>
        static void ShowTrialUpgradedMessageBox()
        {
            string caption = StringTranslator.GetString("HelpTool.TrialUpgradeTitle");
            string message = StringTranslator.GetString("HelpTool.TrialUpgrade");
            BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
        }

        /// <summary>
        /// Shutdown follows the box, so the application ends once the user acknowledges that the
        /// trial has run out.
        /// </summary>
        static void ShowTrialExpiredMessageBox()
        {
            string caption = StringTranslator.GetString("App.TrialExp");
            string message = StringTranslator.GetString("App.TrialOut");
            BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            Application.Current.Shutdown();
        }

        static void ShowStudioUpgradedMessageBox()
        {
            string caption = StringTranslator.GetString("HelpTool.UpgradeStudioTitle");
            string message = StringTranslator.GetString("HelpTool.UpgradeStudio");
            BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
        }

        public static ModelCommand ShowUnlockStore { get { return _showUnlockStoreCmd; } }

        static bool ShowUnlockStoreCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// Opens the plugin dialog; it is not the upgrade type, so closing it produces no message
        /// from OnPixieDialogClosed.
        /// </summary>
        static void ShowUnlockStoreExec(object param)
        {
            ShowPixieDialog(PixieDialogType.Plugins);
        }

        public static ModelCommand StudioOnFaceBook { get { return _studioOnFaceBookCmd; } }

        static void StudioOnFaceBookExec(object param)
        {
            string url = "http://www.facebook.com/studiovendor";
            try
            {
                Process.Start(url);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + url;
                Braveren.AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }

        public static ModelCommand ShowPurchaseActivationKeys { get { return _showPurchaseActivationKeysCmd; } }

        static bool PurchaseActivationKeysCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// The activation-key commands are always enabled and differ only in the dialog type they
        /// request.
        /// </summary>
        static void PurchaseActivationKeysExec(object param)
        {
            ShowPixieDialog(PixieDialogType.PurchaseActivationKeys);
        }

        public static ModelCommand ShowViewActivationKeys { get { return _showViewActivationKeysCmd; } }

        static bool ViewActivationKeysCanExec(object param)
        {
            return true;
        }

        static void ViewActivationKeysExec(object param)
        {
            ShowPixieDialog(PixieDialogType.ViewActivationKeys);
        }

        public static ModelCommand ShowEnterActivationKeys { get { return _showEnterActivationKeysCmd; } }

        static bool EnterActivationKeysCanExec(object param)
        {
            return true;
        }

        static void EnterActivationKeysExec(object param)
        {
            ShowPixieDialog(PixieDialogType.EnterActivationKeys);
        }

        public static ModelCommand ShowRegenerateActivationKeys { get { return _showRegenerateActivationKeysCmd; } }

        static bool RegenerateActivationKeysCanExec(object param)
        {
            return true;
        }

        static void RegenerateActivationKeysExec(object param)
        {
            ShowPixieDialog(PixieDialogType.RegenerateActivationKeys);
        }

        public static ModelCommand ShowActivateAllCodecs { get { return _showActivateAllCodecsCmd; } }

        static bool ActivateAllCodecsCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// Without a registered handler it returns at once; otherwise it calls IsFeatureEnabled for
        /// each of eight codec features in a fixed order, and any effect comes from those calls on
        /// the handler.
        /// </summary>
        static void ActivateAllCodecsExec(object param)
        {
            IPixieHandler Pixie = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
            if (Pixie == null)
                return;

            Pixie.IsFeatureEnabled(PixieFeatureenum.avcCodec);
            Pixie.IsFeatureEnabled(PixieFeatureenum.dvCodec);
            Pixie.IsFeatureEnabled(PixieFeatureenum.dv50Codec);
            Pixie.IsFeatureEnabled(PixieFeatureenum.hdcamCodec);
            Pixie.IsFeatureEnabled(PixieFeatureenum.dvcproHDCodec);
            Pixie.IsFeatureEnabled(PixieFeatureenum.dvcproHD50Codec);
            Pixie.IsFeatureEnabled(PixieFeatureenum.mlCodec);
            Pixie.IsFeatureEnabled(PixieFeatureenum.mlInputOnly);
        }

        public static ModelCommand ShowPassport { get { return _showPassportCmd; } }

        static bool ShowPassportCanExec(object param)
        {
            return true;
        }

        static void ShowPassportExec(object param)
        {
            string SerialNumber = "";
            string PassPort = "";
            string ProductID = "";

            // Uses a fresh CPixie rather than the cached handler. PixieInit must come before the
            // reads, which fill the strings by reference, and PixieFree releases the object before
            // the modal dialog opens.
            CPixie Pixie = new CPixie();
            Pixie.PixieInit();
            Pixie.GetProductID(ref ProductID);
            Pixie.GetSerialNumber(ref SerialNumber);
            Pixie.GetPassPort(ref PassPort);
            Pixie.PixieFree();

            // Setting the main window as owner ties the modal dialog to it.
            Passport dlg = new Passport() { Owner = Application.Current.MainWindow, SerialNumber = SerialNumber, PassPort = PassPort };
            dlg.ShowDialog();

        }

        public static ModelCommand AutoSmartMessageCheck { get { return _autoSmartMessageCheckCmd; } }

        static bool AutoSmartMessageCheckCanExec(object param)
        {
            return true;
        }

        static void AutoSmartMessageCheckExec(object param)
        {
            // Runs the check with a flag combination that differs from the menu-triggered update
            // and offer checks below; its result is not examined, so no "nothing found" box
            // appears here.
            SmartMessageManager.DoSmartMessageCheck(false, true, false, false);
        }

        public static ModelCommand ShowSmartMessage { get { return _showSmartMessageCmd; } }

        static bool ShowSmartMessageCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// Shows the auto-check choice inside a message box, preloaded from
        /// SmartMessage/AutoUpdateCheck with true as the default. Only OK saves the choice and runs
        /// a check; if that check returns NoMessages, the user is told there are no updates. Any
        /// other way of closing leaves the setting untouched.
        /// </summary>
        static void ShowSmartMessageExec(object param)
        {
            ISettings settings = Braveren.AppFramework.PublicInterface.Get<ISettings>();

            const string Section = "SmartMessage";
            string caption = StringTranslator.GetString("HelpTool.SmartMessageCaption");

            UpdateCheckControl cntrl = new UpdateCheckControl();
            cntrl.Result = settings.ReadSettingBool(Section, "AutoUpdateCheck", true) ? AutoUpdateCheckType.Auto : AutoUpdateCheckType.Manual;

            MessageBoxResult result = BraverenMessageBox.Show(Application.Current.MainWindow, cntrl, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, false, false);
            if (result == MessageBoxResult.OK)
            {
                settings.WriteSettingBool(Section, "AutoUpdateCheck", cntrl.Result == AutoUpdateCheckType.Auto);
                SmartMessageManager.SmartMessageResult SMMresult = SmartMessageManager.DoSmartMessageCheck(true, true, false, false);
                if (SMMresult == SmartMessageManager.SmartMessageResult.NoMessages)
                {
                    string message = StringTranslator.GetString("HelpTool.NoUpdates");
                    BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
                }
            }
        }

        public static ModelCommand ShowSmartMessageOffers { get { return _showSmartMessageOffersCmd; } }

        static bool ShowOfferMessageCanExec(object param)
        {
            return true;
        }

        static void ShowOfferMessageExec(object param)
        {
            // The offer check uses its own flags; only a NoMessages result produces feedback here,
            // and other results show nothing from this method.
            SmartMessageManager.SmartMessageResult Result = SmartMessageManager.DoSmartMessageCheck(true, false, true, false);
            if (Result == SmartMessageManager.SmartMessageResult.NoMessages)
            {
                string caption = StringTranslator.GetString("HelpTool.SmartMessageCaption");
                string message = StringTranslator.GetString("HelpTool.NoOffers");
                BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Builds the full sample path from a file name passed as the command parameter. A
        /// non-string parameter or a missing settings service gives null, which disables the load
        /// command. The name is appended with no separator added: for example, an expansion of
        /// C:/Users/Public/Videos/ and the name Sample.wmv give C:\Users\Public\Videos\Sample.wmv.
        /// </summary>
        static string CreateSampleMoviePath(object param)
        {
            string name = param as String;
            if (name == null)
                return null;

            ISettings settings = Braveren.AppFramework.PublicInterface.Get<ISettings>();
            if (settings == null)
                return null;

            // get shared documents
            string path = settings.ExpandSymbolicPath("?{AllVideo}");
            // Forward slashes in the expansion are normalized to backslashes before the name is
            // appended.
            path = path.Replace('/', '\\');

            // add the sample name
            return path + name;
        }

        public static ModelCommand ShowLoadSampleMovie { get { return _showLoadSampleMovieCmd; } }

        /// <summary>
        /// Enabled only when the parameter names a file that exists in the shared video folder.
        /// </summary>
        static bool ShowLoadSampleMovieCanExec(object param)
        {
            string path = CreateSampleMoviePath(param);
            if (path == null)
                return false;

            return File.Exists(path);
        }

        /// <summary>
        /// Recomputes the path from the parameter rather than relying on the earlier CanExec call;
        /// a null path does nothing.
        /// </summary>
        static void ShowLoadSampleMovieExec(object param)
        {
            string path = CreateSampleMoviePath(param);
            if (path != null)
                EditorHelper.FireMovieEditor(path);
        }

        public static ModelCommand ShowFirstTimeUsage { get { return _showFirstTimeUsageCmd; } }

        static bool ShowFirstTimeUsageCanExec(object param)
        {
            return true;
        }

        static void ShowFirstTimeUsageExec(object param)
        {
            // Each run creates a new model, so the dialog starts from fresh state.
            FirstTimeUsage dlg = new FirstTimeUsage() { Owner = Application.Current.MainWindow, DataContext = new FirstTimeUsageModel() };
            dlg.ShowDialog();
        }

        public static ModelCommand ShowGuidedTour { get { return _showGuidedTourCmd; } }

        static bool ShowGuidedTourCanExec(object param)
        {
            return true;
        }

        static void ShowGuidedTourExec(object param)
        {
            string location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            string Path = location.Replace(@"file:\", "");
            Path = Path.Replace(@"\programs", @"\");

            string WorkingDir = Path + @"GuidedTour";
            Path += @"GuidedTour\GuidedTour.exe";

            // Starts the tour only if the file exists and no process of that name is running.
            // GetProcessCount also brings an existing tour window to the front, so a second
            // request focuses that window instead of launching another.
            if ((System.IO.File.Exists(Path)) && (GetProcessCount(System.IO.Path.GetFileNameWithoutExtension(Path), true, false) == 0))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(Path) { WorkingDirectory = WorkingDir };
                System.Diagnostics.Process.Start(startInfo);
            }
        }

        public static ModelCommand ShowContextHelp { get { return _showContextHelp; } }

        static bool ShowContextHelpCanExec(object param)
        {
            return true;
        }

        static void ShowContextHelpExec(object param)
        {
            // Uses the element focused within the main window's focus scope; an element that is
            // not a FrameworkElement reaches ShowF1Help as null.
            FrameworkElement el = FocusManager.GetFocusedElement(Application.Current.MainWindow) as FrameworkElement;
            Braveren.AppFramework.WPF.Help.ShowF1Help(el);
        }

        public static ModelCommand ShowExternalHelp { get { return _showExternalHelp; } }

        static bool ShowExternalHelpCanExec(object param)
        {
            return true;
        }
            
        /// <summary>
        /// Opens the compiled help file in a separate viewer process. A string parameter becomes a
        /// map id: for example, "42" gives the arguments -mapid 42 followed by the path of
        /// Studio.CHM in the default help folder. Any other parameter opens the file at its start.
        /// On later calls, the previous process's StartInfo object is reused with new arguments.
        /// </summary>
        static void ShowExternalHelpExec(object param)
        {
            // file name of the help module
            string filename = "hh.exe";

            string path;
            string helppath = Braveren.AppFramework.WPF.Help.DefaultHelpFolder;
            path = Path.Combine(helppath, "Studio.CHM");

            // explicitly force not topmost
            Window wnd = Braveren.AppFramework.WPF.Help.Window;
            // A topmost help window would stay above the external viewer, so Topmost is cleared
            // first.
            if (wnd != null)
                wnd.Topmost = false;
           

            ProcessStartInfo info = null;
            if (_externalhelpProcess == null)
            {
                info = new ProcessStartInfo(filename);
                info.FileName = filename;
                info.ErrorDialog = false;
            }
            else
            {
                info = _externalhelpProcess.StartInfo;
            }


            if (param is String)
            {
                string id = param as String;

                int ID;
                if (Int32.TryParse(id, out ID))
                {
                    info.Arguments = string.Format("-mapid {0} {1}", ID, path);
                }
                else
                {
                    info.Arguments = string.Format("-mapid {0} {1}", id, path);
                }


            }
            else
            {
                info.Arguments = path;
            }

            // The new viewer is started before the old one is closed. The field still holds the
            // old process at this point, so CloseExternalHelpViewer shuts that one, and only then
            // is the new process stored; swapping the two steps would close the viewer just
            // opened.
            Process p = Process.Start(info);

            CloseExternalHelpViewer();

            _externalhelpProcess = p;
        }

        /// <summary>
        /// Releases the tracked viewer: a still-running process is asked to close its main window,
        /// then the Process handle is released and the field cleared. With nothing tracked, it does
        /// nothing.
        /// </summary>
        internal static void CloseExternalHelpViewer()
        {
            if (_externalhelpProcess != null)
            {
                if (!_externalhelpProcess.HasExited)
                {
                    //this shuts down the HH.exe properly
                    _externalhelpProcess.CloseMainWindow();
                }
                _externalhelpProcess.Close();
                _externalhelpProcess = null;
            }
        }

        public static ModelCommand ShowExternalTutorial { get { return _showExternalTutorial; } }

        static bool ShowExternalTutorialCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// The parameter is taken as the URL; a non-string parameter gives null. Any exception from
        /// the launch is caught and reported in the same error box as the other links.
        /// </summary>
        static void ShowExternalTutorialExec(object param)
        {
            string url = param as String;
            Window wnd = Braveren.AppFramework.WPF.Help.Window;
            if (wnd != null)
                wnd.Topmost = false;

            try
            {
                Process.Start(url);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + url;
                BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }

        public static ExtendToolTipHelper HelpLinkInstance { get { return _helpLinkInstance; } }

        /// <summary>
        /// Instance state behind the extended-tooltip switch, shared through HelpLinkInstance. It
        /// raises PropertyChanged when the flag changes so that bound UI can follow, and it keeps
        /// LinkedToolTipEx told of the current value.
        /// </summary>
        public class ExtendToolTipHelper : INotifyPropertyChanged
        {
            /// <summary>
            /// Null means the setting has not been loaded yet; the first get fills it.
            /// </summary>
            private bool? _isEnabled;
            private readonly ModelCommand _toggleExtendedTooltipModeCmd;
            public ExtendToolTipHelper()
            {
                // The toggle command is always executable; the constructor also installs
                // AskDontAskAgain as the handler that LinkedToolTipEx calls, replacing any handler
                // set there before.
                _toggleExtendedTooltipModeCmd = new ModelCommand(ToggleExtendedTooltipModeCommandExecute, parameter => true);
                LinkedToolTipEx.DontAskAgainHandler = AskDontAskAgain;
            }

            /// <summary>
            /// Asks whether to turn extended tooltips off, with No as the default, under the
            /// don't-ask-again id that the setter resets on re-enable. Yes goes through the toggle
            /// path with false, so the change is also saved to settings.
            /// </summary>
            private void AskDontAskAgain()
            {
                MessageBoxResult result = BraverenMessageBox.Show(_extendedToolTipsDontAskAgainId, MessageBoxResult.No,
                                                              BraverenMessageBox.GetActiveWindow(),
                                                              Braveren.AppFramework.WPF.StringTranslator.GetString(
                                                                  "HelpTool.LinkedInfotipsMessage"),
                                                              Braveren.AppFramework.WPF.StringTranslator.GetString(
                                                                  "HelpTool.LinkedInfotipsCaption"),
                                                              MessageBoxButton.YesNo,
                                                              MessageBoxImage.Question, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                {
                    ToggleExtendedTooltipModeCommandExecute(false);
                }
            }

            /// <summary>
            /// Lazy getter: starts from false, overrides that from the HelpTools setting when a
            /// settings service exists, and pushes the result to LinkedToolTipEx once, so the
            /// tooltip control matches before first use.
            /// </summary>
            public bool IsEnabledExtendedToolTips
            {
                get
                {
                    if (!_isEnabled.HasValue)
                    {
                        _isEnabled = false;
                        ISettings settings = PublicInterface.Get<ISettings>();
                        if (settings != null)
                        {
                            _isEnabled = settings.ReadSettingBool("HelpTools", IsEnabledExtendedToolTipsSetting, _isEnabled.Value);
                        }
                        LinkedToolTipEx.SetExtendedTooltipIsEnabled(_isEnabled.Value);
                    }
                    return _isEnabled.Value;
                }
                // The setter acts only on a real change. It updates the control and notifies
                // listeners but does not write settings, which is left to
                // ToggleExtendedTooltipModeCommandExecute. Enabling clears the stored
                // don't-ask-again answer so the prompt can appear again.
                set
                {
                    if (_isEnabled != value)
                    {
                        _isEnabled = value;
                        LinkedToolTipEx.SetExtendedTooltipIsEnabled(_isEnabled.Value);
                        OnPropertyChanged("IsEnabledExtendedToolTips");
                        if (_isEnabled.Value)
                        {
                            BraverenMessageBox.ResetDontAskAgain(_extendedToolTipsDontAskAgainId);
                        }
                    }
                }
            }

            public ModelCommand ToggleExtendedTooltipModeCmd
            {
                get { return _toggleExtendedTooltipModeCmd; }
            }

            /// <summary>
            /// The parameter must be a boxed bool, otherwise the cast throws. The in-memory value
            /// changes first, so it takes effect even when no settings service is available; in
            /// that case only the save is skipped.
            /// </summary>
            public void ToggleExtendedTooltipModeCommandExecute(object param)
            {
                bool setting = (bool)param;
                IsEnabledExtendedToolTips = setting;

                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings == null)
                {
                    return;
                }

                settings.WriteSettingBool("HelpTools", IsEnabledExtendedToolTipsSetting, setting);
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                // Copying the delegate to a local keeps an unsubscribe between the null check and
                // the call from causing a null invocation.
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }
        } 
        #endregion

        public static ModelCommand ShowUserManual { get { return _showUserManualCmd; } }

        static bool ShowUserManualCanExec(object param)
        {
            return true;
        }

        static void ShowUserManualExec(object param)
        {
            string url = "http://redirect.studio-vendor.example/redirect/redirect.aspx?linkid=0890";
            try
            {
                Process.Start(url);
            }
            catch
            {
                string caption = StringTranslator.GetString("HelpTool.ErrorLink");
                string message = StringTranslator.GetString("HelpTool.ErrorLinkMsg") + ": " + url;
                Braveren.AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }

        static bool ShowAboutCanExec(object param)
        {
            return true;
        }

        /// <summary>
        /// Builds the About text from CPixie. GetBuildNumber fills the build string, which is
        /// parsed into a Version. Between PixieInit and PixieFree, the product id, product name and
        /// beta state are read. Beta and WarnBeta add a beta suffix to the name and give a two-line
        /// text of build then expiry; Release gives one version line; any other state leaves the
        /// text empty.
        /// </summary>
        static void ShowAboutExec(object param)
        {
            string filename = "0";
            CPixie.GetBuildNumber(ref filename);
            Version build = new Version(filename);

            string product = "";
            string productName = "";
            string message = "";

            CPixie Pixie = new CPixie();
            Pixie.PixieInit();
            Pixie.GetProductID(ref product);
            Pixie.GetProductName(ref productName);
            string beta = "";

            BetaState BetaResult = Pixie.GetBetaPeriod(ref beta);
            switch (BetaResult)
            {
                case BetaState.Beta:
                case BetaState.WarnBeta:
                    productName = string.Format("{0} {1}", productName, StringTranslator.GetString("HelpTool.Beta"));
                    message = string.Format("{0} {1}\r\n{2} {3}", StringTranslator.GetString("HelpTool.Build"), build,
                        StringTranslator.GetString("HelpTool.Betawillexpire"), beta);
                    break;
                case BetaState.Release:
                    message = string.Format("{0} {1}", StringTranslator.GetString("HelpTool.Version"), build);
                    break;
                default:
                    break;
            }

            Pixie.PixieFree();

            About dlg = new About() { Owner = Application.Current.MainWindow, Product = product, Build = message, ProductName = productName };
            dlg.ShowDialog();
        }

        //*************************************************************************************************
        // Function: Counts the running processes of the given name and optionally shows the window of the first one. 
        // -return value: number of processes found, 0 if the first one hangs and bRestartIfProcessHangs is set
        // -bSetFocus= show the window of the found process
        // -bRestartIfProcessHangs= defines if process should be considered terminated on hangup
        //*************************************************************************************************
        static int GetProcessCount(string ProcessName, bool bSetFocus, bool bRestartIfProcesshangs)
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            if (bSetFocus && processes.Length > 0)
            {
                IntPtr hWnd = processes[0].MainWindowHandle;
                // 1 is the Win32 SW_SHOWNORMAL value, which restores and shows the window.
                ShowWindow(hWnd, 1);
                // The hang check runs only when focusing was requested, so with bSetFocus false a
                // hung process still counts as running.
                if (bRestartIfProcesshangs && !processes[0].Responding)
                    return 0;
            }
            return processes.Length;
        }
        /// <summary>
        /// Win32 ShowWindow from User32; GetProcessCount ignores its return value.
        /// </summary>
        [DllImport("User32.dll")]
        static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

    }
}
#pragma warning restore 1591
