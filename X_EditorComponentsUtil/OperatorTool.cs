/*
 * Hosts a real-time effect editor UI, obtained from a player, in its own WPF window, and supplies
 * condition data about enabled features, the product and the operating system.
 * OperatatorCustumUI.Open gets an IRTEffectEditor from the player, creates an owned, fixed-size
 * window that matches the editor's rect, and hands the window handle to the editor. Refresh then
 * pushes interpolated double parameter values into the editor, and the editor's change
 * notifications are raised again to subscribers. Teardown runs through CloseConnection, from
 * either Close or the window's Closing event, and the Closing handler also stores the window
 * position in settings for the next Open. ConditionEnvironment builds its three string sets lazily
 * and caches them until a setter replaces them.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.TaltaNia;
using System;
using System.Collections.Generic;
using System.Threading;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.Util {
    // ================================================
    // OperatorToolCrop
    // ================================================
    public class OperatorToolCrop : OperatorToolBase {

        /// <summary>
        /// Supplies only the fixed tool name; all other behaviour comes from OperatorToolBase.
        /// </summary>
        public override string name {
            get { return "Crop"; }
        }

    }

    /// <summary>
    /// Holds at most one open editor at a time; _host, _iEE and _player are all set together at the
    /// end of a successful Open and cleared during teardown, and IsOpen is judged from _host alone.
    /// </summary>
    public class OperatatorCustumUI {
        // ------------------------------------------------------------
        // event management
        // ------------------------------------------------------------
        public event EffectEditorChangedHandler EffectEditorChanged;
        /// <summary>
        /// Raised from OnHostClosing, so subscribers hear about both an explicit Close and a user
        /// closing the window.
        /// </summary>
        public event EventHandler EffectEditorClosing;

        // ------------------------------------------------------------
        // Open
        // ------------------------------------------------------------
        public bool Open(IPlayer player, IObjectSnapshot op, string title) {
            // check args & state
            if (player == null || op == null) {
                return false;
            }

            // A second Open while one is active is refused rather than replacing the current
            // editor.
            if (IsOpen) {
                return false;
            }
        
            IRTEffectEditor iEE = player.OpenRTInterface<IRTEffectEditor>(op.ObjectId, false);

            if (iEE == null) {
                return false;
            }

            // The active window becomes the owner when there is one; otherwise the main window
            // does, so the dialog still has an owner when the application is in the background.
            Window ownerWindow = Application.Current.MainWindow;
            foreach (Window win in Application.Current.Windows) {
                if (win.IsActive) {
                    ownerWindow = win;
                    break;
                }
            }

            // create & open a window to host the effect UI
            Window   hostWindow = null;
            // An empty rect means the editor has no UI to host; hostWindow stays null and the
            // check further down releases the interface and returns false.
            Rect r = iEE.GetRect();
            if (!r.IsEmpty) {

                hostWindow = new Braveren.AppFramework.WPF.BraverenWindow();
                // The helper is created now, but its Handle is read only after Show, once the
                // window has a native handle to give to the editor.
                System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(hostWindow);

                double bw = SystemParameters.BorderWidth;
                double ch = SystemParameters.CaptionHeight;

                // Set the owner of the window. This will make the custom UI dialog window
                // hide when the main window is minimized.
                hostWindow.Owner = ownerWindow;
                // The window is made larger than the editor rect by the system border and caption
                // sizes, e.g. a 400x300 rect with a border of 1 and a caption of 22 gives a
                // 401x323 window.
                hostWindow.Width = r.Width + bw;
                hostWindow.Height = r.Height + ch + bw;
                hostWindow.Style = (System.Windows.Style)Application.Current.FindResource("Skin02_Window_Style");
                hostWindow.AllowsTransparency = false;
                hostWindow.ResizeMode = ResizeMode.NoResize;
                hostWindow.Title = title;

                double x = -1, y = -1;
                ISettings settings = Braveren.AppFramework.PublicInterface.Get<Braveren.AppFramework.ISettings>();
                if(settings != null)
                {
                    x = settings.ReadSettingDouble("MediaEditor", "CustomUI_PosX", -1);
                    y = settings.ReadSettingDouble("MediaEditor", "CustomUI_PosY", -1);
                }
                // -1 is the "no stored position" sentinel and centres the window only when both
                // values are -1; any other pair, even one with a single -1, is applied as a manual
                // position.
                if (y == -1 && x == -1)
                {     
                    hostWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    hostWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    hostWindow.Left = x;
                    hostWindow.Top = y;
                }
                hostWindow.ShowInTaskbar = false;
                // The window must be shown before iEE.Open so that the interop handle exists.
                hostWindow.Show();

                // If the editor refuses the window, the window is closed before the Closing
                // handler is attached, so OnHostClosing does not run and no position is saved.
                if (!iEE.Open(wih.Handle)) {
                    hostWindow.Close();
                    hostWindow = null;
                }
            }
            // Reached when the rect was empty or the editor's Open failed; the RT interface is
            // handed back so nothing stays held.
            if (hostWindow == null) {
                player.CloseRTInterface(iEE);
                return false;
            }

            // we are in business - remember these objects for later use
            _player = player;
            _iEE = iEE;
            // Change events are subscribed only after both opens have succeeded, so a failed Open
            // leaves no handler attached.
            _iEE.EffectEditorChanged += OnEffectEditorChanged;
            _host = hostWindow;
            // Attached last so that closing the window by any means runs the full teardown in
            // OnHostClosing.
            _host.Closing += OnHostClosing;

            return true;
        }

        // ------------------------------------------------------------
        // Close
        // ------------------------------------------------------------
        public bool Close() {
            // Returns false when nothing is open, so repeated calls are harmless.
            if (!IsOpen) {
                return false;
            }

            // close the connection, then the window
            CloseConnection();
            // Closing the window raises Closing, so OnHostClosing still runs; its own
            // CloseConnection call finds the fields already null and does nothing, then it
            // notifies subscribers, saves the position and clears _host.
            _host.Close();
            return true;
        }

        // ------------------------------------------------------------
        // Refresh
        // ------------------------------------------------------------
        public bool Refresh(IOperatorProperty iOP, MTime time) {
            // Unassigned or infinite times cannot be interpolated, so the call is rejected with
            // false before the editor is touched.
            if (IsOpen == false || iOP == null || time.IsUnassigned || time.IsInfinity || _iEE == null) {
                return false;
            }
            IList<IParameter> lipar = iOP.Parameters;
            // Returns true because there is nothing to push, which is not a failure.
            if (lipar == null) {
                // the refresh target is not a composite Operator
                return true;
            }
            bool   result = true;
            // Every EditHost_SetValue call is bracketed by UpdateBegin and UpdateEnd, so the
            // editor receives the values as one batch.
            _iEE.EditHost_UpdateBegin(EffectEditorUpdateReason.none);

            double dpValue;

            foreach (IParameter iPar in lipar) {
                // Only double-valued parameters are sent; null entries and every other value type
                // are skipped.
                if (iPar == null || iPar.ValueType != ParameterType.Double) {
                    continue;
                }
                // Relies on a double parameter interpolating to a TypedParameterValue<Double>; any
                // other value type would make the cast throw.
                dpValue = ((TypedParameterValue<Double>)iPar.InterpolatedValue(time)).Value;
                // The results are combined with AND, so one failed set makes the result false but
                // the remaining parameters are still sent.
                result &= _iEE.EditHost_SetValue(iPar.ID, dpValue);
            }
            _iEE.EditHost_UpdateEnd();

            return result;
        }

        // ------------------------------------------------------------
        // IsOpen
        // ------------------------------------------------------------
        public bool IsOpen {
            get {
                return _host != null;
            }
        }

        // ------------------------------------------------------------
        // OnHostClosing
        // ------------------------------------------------------------
        private void OnHostClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Runs for every close path; the connection is dropped first, then subscribers are
            // told, and the handler detaches itself before the position is read and _host is
            // cleared.
            CloseConnection();
            if(EffectEditorClosing != null) {
                EffectEditorClosing(this, new EventArgs());
            }
            _host.Closing -= OnHostClosing;

            ISettings settings = Braveren.AppFramework.PublicInterface.Get<Braveren.AppFramework.ISettings>();
            if (settings != null)
            {
                // The position is read after the window starts closing and becomes the start
                // position of the next Open; a window left exactly at (-1, -1) would be centred
                // next time because of the sentinel.
                settings.WriteSettingDouble("MediaEditor", "CustomUI_PosX", _host.Left);
                settings.WriteSettingDouble("MediaEditor", "CustomUI_PosY", _host.Top);
            }
            _host = null;
        }

        // ------------------------------------------------------------
        // CloseConnection
        // ------------------------------------------------------------
        private void CloseConnection() {
            // When the player is playing it is paused first, and the editor is closed only after
            // that.
            if (_iEE != null && _player != null) {
                if((_player.State & PlayerStates.Playing) == PlayerStates.Playing) {
                    _player.Pause();
                    int i;
                    // i counts elapsed milliseconds in 10 ms steps, so the wait ends as soon as
                    // Playing clears or after about 2 seconds (200 sleeps).
                    for (i = 0; (_player.State & PlayerStates.Playing) == PlayerStates.Playing && i < 2000; i += 10)
                        System.Threading.Thread.Sleep(10);
                }
                _iEE.EffectEditorChanged -= OnEffectEditorChanged;
                _iEE.Close();
                // The RT interface is handed back to the player only if it has stopped playing
                // within the wait.
                if((_player.State & PlayerStates.Playing) != PlayerStates.Playing) {
                    _player.CloseRTInterface(_iEE);
                }
            }
            // Cleared unconditionally, which makes any later call a no-op.
            _iEE = null;
            _player = null;
        }

        // ------------------------------------------------------------
        // OnEffectEditorChanged
        // ------------------------------------------------------------
        private void OnEffectEditorChanged(object sender, EffectEditorChangedEventArgs e) {
            // Re-raises the editor's event with this object as sender and the original arguments.
            if (EffectEditorChanged != null) {
                EffectEditorChanged(this, e);
            }
        }

        // ------------------------------------------------------------
        // members
        // ------------------------------------------------------------
        private IPlayer _player;
        private IRTEffectEditor _iEE;
        private Window _host;
    }

    /// <summary>
    /// Each collection is built on first read and cached; assigning a collection replaces the
    /// cache, and assigning null makes the next read rebuild it from the current state.
    /// </summary>
    public class ConditionEnvironment : IConditionEnvironment
    {
        public StereoscopicType Stereoscopic { get; set; }

        private ICollection<string> _FeatureMatrix;
        public ICollection<string> FeatureMatrix
        {
            get
            {
                if (_FeatureMatrix == null)
                {
                    var pixieHatch = AppFramework.PublicInterface.Get<IPixieHandler>();

                    ICollection<string> result = new HashSet<string>();

                    foreach (PixieFeatureenum e in Enum.GetValues(typeof(PixieFeatureenum)))
                    {
                        // Enum values compare by their underlying numbers, so every member at or
                        // below PixieFeatureKeyframe is checked with IsCodecEnabled(e, true) and
                        // every higher member with IsFeatureEnabled.
                        if (e <= PixieFeatureenum.PixieFeatureKeyframe)
                        {
                            if (pixieHatch.IsCodecEnabled(e, true))
                            {
                                // Names are stored lowercased, e.g. PixieFeatureKeyframe becomes
                                // "pixiefeaturekeyframe"; the HashSet drops any duplicates.
                                result.Add(e.ToString().ToLowerInvariant());
                            }
                        }
                        else if (pixieHatch.IsFeatureEnabled(e))
                        {
                            result.Add(e.ToString().ToLowerInvariant());
                        }
                    }
                    _FeatureMatrix = result;
                }
                return _FeatureMatrix;
            }
            set
            {
                _FeatureMatrix = value;
            }
        }

        private ICollection<string> _ProductInfo;
        public ICollection<string> ProductInfo
        {
            get
            {
                if (_ProductInfo == null)
                {
                    var pixieHatch = AppFramework.PublicInterface.Get<IPixieHandler>();
                    ICollection<string> result = new HashSet<string>();
                    // The set always holds exactly one entry: "sku_" followed by the lowercased
                    // SKU name.
                    result.Add("sku_" + pixieHatch.SKU.ToString().ToLowerInvariant());

                    _ProductInfo = result;
                }
                return _ProductInfo;
            }
            set
            {
                _ProductInfo = value;
            }
        }

        private ICollection<string> _SystemInfo;
        public ICollection<string> SystemInfo
        {
            get
            {
                if (_SystemInfo == null)
                {
                    ICollection<string> result = new HashSet<string>();

                    // Is64BitOperatingSystem doesn't give the information we
                    // are interested in (See http://msdn.microsoft.com/en-us/library/system.environment.is64bitoperatingsystem.aspx).
                    // Confusing? Yes. Is there a better property available to tell
                    // us what we want to know? As far as I can find, No.
                    if (Environment.Is64BitOperatingSystem)
                        result.Add("os_64bit");

                    // Holds "os_64bit" on a 64-bit operating system and is empty otherwise; it is
                    // cached either way.
                    _SystemInfo = result;
                }
                return _SystemInfo;
            }
            set
            {
                _SystemInfo = value;
            }
        }
    }
}
