/*
 * Shows application start, crash and work-time counters from the registry in an inspector control
 * panel. The constructor builds a property bag holding three labels and publishes the instance.
 * Each time the panel activates, OnActivate reads the Starts, Stops and WorkTime values. It writes
 * formatted text through the three string properties, which store the text in the labels and raise
 * change notifications. Crashes are derived from starts and stops, and an MTBF figure is shown
 * only when the crash count is positive.
 */
using System;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.AppFramework;
using Braveren.NGStudio.ElromexTools;
using Microsoft.Win32;

namespace DesktopNS
{
    internal class MTBFInspectorControlPanelModel : InspectorControlPanelModel, IMTBFInspectorControlPanelModel
    {
        private static readonly Guid _guid = new Guid("{44302C4D-936C-4FBC-9F63-845F7AFE3AD3}");
        public override Guid Id { get { return _guid; } }

        private static string _MTBF_AppStartsId = "MTBF_AppStarts";
        private static string _MTBF_AppCrashesId = "MTBF_AppCrashes";
        private static string _MTBF_AppWorkTimeId = "MTBF_AppWorkTime";

        /// <summary>
        /// The full key path, including its HKEY_CURRENT_USER root, is passed as one string to
        /// Registry.GetValue.
        /// </summary>
        private static string MTBFREGKEY = 
            MTBFREGKEY = @"HKEY_CURRENT_USER\Software\" + BraverenStudio.BraverenStudioRegPath + @"\MTBF";


        public MTBFInspectorControlPanelModel()
            : base()
        {
            ValuePropertyBag desktopOptions = new ValuePropertyBag("MTBF");

            var label = new ValuePropertyLabel(_MTBF_AppStartsId, "Starts :   ", string.Empty);
            desktopOptions.Add(label);

            label = new ValuePropertyLabel(_MTBF_AppCrashesId, "Crashes :    ", string.Empty);
            desktopOptions.Add(label);

            label = new ValuePropertyLabel(_MTBF_AppWorkTimeId, "Worktime :  ", string.Empty);
            desktopOptions.Add(label);

            // The string properties find their labels in this bag by id, so PropertyBag must be
            // set before any of them is read or written.
            PropertyBag = desktopOptions;

            Braveren.AppFramework.PublicInterface.Publish<IMTBFInspectorControlPanelModel>(this);
         }

        public override void OnActivate()
        {
            base.OnActivate();

            // Registry.GetValue returns null when the key is missing and the default 0 when only
            // the value is missing. The is int test accepts only DWORD data, so any other data
            // leaves the counter at zero and the label unchanged.
            object storedValue = Registry.GetValue(MTBFREGKEY, "Starts", 0);

            int starts      = 0;
            int stops       = 0;
            int crashes     = 0;

            if (storedValue != null && storedValue is int)
            {
                starts = (int)storedValue;
                this.MTBF_AppStarts = string.Format("{0}", (int)storedValue);
            }

            storedValue = Registry.GetValue(MTBFREGKEY, "Stops", 0);
            if (storedValue != null && storedValue is int)
            {
                stops = (int)storedValue;
                // Stops is increased by one before the subtraction. For example, Starts 10 and
                // Stops 7 give 10 - 8 = 2 crashes, and a negative result is clamped to 0. If Stops
                // is absent, crashes stays 0 and the label is left as it was.
                stops++;

                if (starts > 0)
                {
                    crashes = starts - stops;
                    if (crashes < 0)
                        crashes = 0; 
                    this.MTBF_AppCrashes = string.Format("{0}", crashes);
                }
                else
                {
                    this.MTBF_AppCrashes = string.Format("{0}", 0);
                }
            }

            storedValue = Registry.GetValue(MTBFREGKEY, "WorkTime", 0);
            if (storedValue != null && storedValue is int)
            {
                if (crashes > 0)
                {
                    float MTBF = (int)storedValue;
                    // WorkTime is divided by 60 and then by the crash count. For example, 600 with
                    // 2 crashes gives 5.00, shown as "600 min (MTBF=5.00)". The crashes > 0 check
                    // rules out division by zero.
                    MTBF = ((MTBF / 60) /  crashes);
                    this.MTBF_AppWorkTime = string.Format("{0} min (MTBF={1:0.00})", (int)storedValue, MTBF);
                }
                else
                {
                    this.MTBF_AppWorkTime = string.Format("{0} min", (int)storedValue);
                }
            }
        }

        public string MTBF_AppStarts 
        {
            get
            {
                return ((ValueProperty<string>)PropertyBag.GetProperty(_MTBF_AppStartsId)).Value;
            }
            set
            {
                // Only a different string is written into the label and raises a notification. The
                // cast assumes the label is a ValueProperty<string>.
                if (this.MTBF_AppStarts != value)
                {
                    ((ValueProperty<string>)PropertyBag.GetProperty(_MTBF_AppStartsId)).Value = value;
                    OnPropertyChanged("MTBF_AppStarts");
                }
            }
        }

        public string MTBF_AppCrashes
        {
            get
            {
                return ((ValueProperty<string>)PropertyBag.GetProperty(_MTBF_AppCrashesId)).Value;
            }
            set
            {
                if (this.MTBF_AppCrashes != value)
                {
                    ((ValueProperty<string>)PropertyBag.GetProperty(_MTBF_AppCrashesId)).Value = value;
                    OnPropertyChanged("MTBF_AppCrashes");
                }
            }
        }

        public string MTBF_AppWorkTime
        {
            get
            {
                return ((ValueProperty<string>)PropertyBag.GetProperty(_MTBF_AppWorkTimeId)).Value;
            }
            set
            {
                if (this.MTBF_AppWorkTime != value)
                {
                    ((ValueProperty<string>)PropertyBag.GetProperty(_MTBF_AppWorkTimeId)).Value = value;
                    OnPropertyChanged("MTBF_AppWorkTime");
                }
            }
        }
        public string Description { get { return "MTBF Info of ControlPanel"; } }


    }
}
