/*
 * Builds the audio and video page of an inspector control panel. The constructor fills a property
 * bag with a header label and a description text and publishes the model as
 * IAudioVideoInspectorControlPanelModel. Each activation replaces a trigger property whose value
 * is the name of the current default recording device; triggering it launches the Windows sound
 * control panel through rundll32, one instance at a time. When that process exits, the handler
 * refreshes the device name and clears the started flag. OnClose kills a panel still running, and
 * CancelChanges removes the trigger so the next OnActivate recreates it.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Windows;

using Braveren.AppFramework;
using Braveren.TaltaNia.AudioMixerServices;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using CyriRel;

namespace DesktopNS {
    class AudioVideoInspectorControlPanelModel : Braveren.NGStudio.EditorComponents.ControlPanelComponents.InspectorControlPanelModel, IAudioVideoInspectorControlPanelModel  {
        private static readonly Guid _guid = new Guid("{8E6AB372-C1D6-49c0-9515-50FC742F7D4E}");
        public override Guid Id {
            get { return AudioVideoInspectorControlPanelModel._guid; }
        }

        /// <summary>
        /// Blocks a second launch while the panel is open and tells OnClose whether there is a
        /// process to kill.
        /// </summary>
        bool _bProcessStarted = false;
        static string ValuePropertyHeaderId = "ValuePropertyHeader";
        static string ValuePropertyTextId = "ValuePropertyText";
        static string _showWindowsAudioControlPanelId = "ShowWindowsAudioControlPanel";

        /// <summary>
        /// One Process object is reused for every launch.
        /// </summary>
        private Process _process = new Process();
        /// <summary>
        /// Last name looked up, set to empty at the start of each lookup and left empty when it
        /// fails; VoiceOverInput returns it.
        /// </summary>
        private string _deviceName = string.Empty;

        public AudioVideoInspectorControlPanelModel() {
            ValuePropertyBag propertyBag = new ValuePropertyBag("AudioVideo");
            global::Desktop.ValuePropertyNonSerializableLabel propLabel = new global::Desktop.ValuePropertyNonSerializableLabel(AudioVideoInspectorControlPanelModel.ValuePropertyHeaderId, "", "", "", true, true, true, typeof(InspectorItemLabel).AssemblyQualifiedName);
            propertyBag.Add(propLabel);
            global::Desktop.ValuePropertyNonSerializableString propText = new global::Desktop.ValuePropertyNonSerializableString(AudioVideoInspectorControlPanelModel.ValuePropertyTextId, "", "", StringTranslator.GetString("Desktop.InputDevice.Description"), true, true, true, false, typeof(global::Desktop.InspectorItemTextBlock).AssemblyQualifiedName);
            propertyBag.Add(propText);
            PropertyBag = propertyBag;
            PublicInterface.Publish<IAudioVideoInspectorControlPanelModel>(this);
        }

        /// <summary>
        /// Removing an existing trigger first keeps repeated activations from adding a duplicate
        /// and refreshes its device name.
        /// </summary>
        public override void OnActivate() {
            ValuePropertyBag propertyBag = PropertyBag;
            ValuePropertyTrigger propTrigger = (ValuePropertyTrigger)propertyBag.GetProperty(AudioVideoInspectorControlPanelModel._showWindowsAudioControlPanelId);
            if(propTrigger != null) {
                propertyBag.RemoveProperty(propTrigger);
            }

            string label = StringTranslator.GetString("Desktop.AudioVideo.ShowWindowsAudioControlPanel");
            propTrigger = new ValuePropertyTrigger(AudioVideoInspectorControlPanelModel._showWindowsAudioControlPanelId, label, label, GetAudioRecordingDeviceName(), true, true, false, null, OnShowWindowsAudioControlPanel);
            propertyBag.Add(propTrigger);
        }

        public override void OnClose(bool apply) {
            if(_bProcessStarted && !_process.HasExited) {
                // Unsubscribing before Kill keeps the forced exit from running OnProcessExited and
                // querying the device again.
                _process.Exited -= OnProcessExited;

                _bProcessStarted = false;

                _process.Kill();
            }
        }
        public override bool CancelChanges() {
            ValuePropertyBag propertyBag = PropertyBag;
            ValuePropertyTrigger propTrigger = (ValuePropertyTrigger)propertyBag.GetProperty(AudioVideoInspectorControlPanelModel._showWindowsAudioControlPanelId);
            if (propTrigger != null) {
                propertyBag.RemoveProperty(propTrigger);
            }
            return base.CancelChanges();
        }

        /// <summary>
        /// The trailing argument to mmsys.cpl differs between Vista-or-later and earlier systems.
        /// If starting fails, the error is only logged and the started flag stays false, so the
        /// trigger can try again.
        /// </summary>
        public void ShowWindowsAudioControlPanel() {
            try {
                _process.StartInfo.FileName = "rundll32.exe";
                string arg = "shell32.dll,Control_RunDLL mmsys.cpl,@0,2";
                if (OSVersionUtil.IsWindowsVistaOrBetter) {
                    arg = "shell32.dll,Control_RunDLL mmsys.cpl,@0,1";
                }
                _process.StartInfo.Arguments = arg;
                // Associate a handler with the Exited event on the Process instance.
                _process.EnableRaisingEvents = true;
                _process.Exited += OnProcessExited;
                // Handle any exceptions that might be thrown while trying to
                // start or stop the process.
                _process.Start();
                _bProcessStarted = true;
            }
            catch (Win32Exception ex) {
                LogException(ex);
            }
            catch (ObjectDisposedException ex) {
                LogException(ex);
            }
            catch (FileNotFoundException ex) {
                LogException(ex);
            }
            catch (InvalidOperationException ex) {
                LogException(ex);
            }
        }

        void OnShowWindowsAudioControlPanel(ValuePropertyBase sender, string propertyname) {
            // Clicks are ignored while a panel launched from here is still open.
            if(!_bProcessStarted) {
                ShowWindowsAudioControlPanel();
            }
        }

        void OnProcessExited(object sender, EventArgs e) {
            ValuePropertyTrigger propTrigger = (ValuePropertyTrigger)PropertyBag.GetProperty(AudioVideoInspectorControlPanelModel._showWindowsAudioControlPanelId);
            if (propTrigger != null) {
                propTrigger.Value = GetAudioRecordingDeviceName();
            }
            _bProcessStarted = false;
        }

        /// <summary>
        /// Returns the translated "no device" text when the mixer has no device detail or throws a
        /// MixerException; in those cases _deviceName stays empty, so VoiceOverInput yields an
        /// empty string while the trigger shows the translated text. Other exception types are not
        /// caught here.
        /// </summary>
        string GetAudioRecordingDeviceName() {
            _deviceName = string.Empty;
            try {
                Mixer inMixer = new Mixer(MixerType.In);
                MixerDetail detail = inMixer.DeviceDetail;
                if (detail == null) {
                    string message = string.Format("Device detail is null for default audio in defined by windows");
                    DebugLog.Trace(0x390, 0, message);
                }
                else {
                    _deviceName = AudioControl.GetAudioSourceFriendlyName(detail.MixerName);
                    return _deviceName;
                }
            }
            catch (MixerException ex) {
                LogException(ex);
            }
            return StringTranslator.GetString("Desktop.InputDevice.NoDevice");
        }

        private static void LogException(Exception ex) {
            // Puts separator lines, the exception type, message and stack trace each on its own
            // line.
            string message = string.Format("====================={0}Exception occured{0}Type: {1}{0}Message: {2}{0}StackTrace:{0}{3}{0}====================={0}",
                Environment.NewLine,
                ex.GetType().FullName,
                ex.Message,
                ex.StackTrace);
            DebugLog.Trace(0x390, 0, message);
        }
        public string VoiceOverInput
        {
            get
            {
                // Each read queries the device again and overwrites any value the setter stored.
                GetAudioRecordingDeviceName();
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }
        public string Description
        {
            get
            {
                // Fixed text that does not go through StringTranslator.
                return "Audio&Video Settings of ControlPanel";
            }
        }
    }
}
