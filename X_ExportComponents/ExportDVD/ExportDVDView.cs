/*
 * Presents a DVD export model in a WPF control and serves as that control's data context. Nearly
 * every property passes straight through to the model, and the model's PropertyChanged
 * notifications are re-raised under the same names so bindings on this view refresh. Initialize
 * wires the model and control events, and Shutdown removes them. On load it places the shared
 * target-drive view inside the control. When the disc-name box loses focus, it strips characters
 * unsuitable for file names before storing the name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Collections.ObjectModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.ExportDVD
{
    public class ExportDVDView : View,IViewEnableState
    {
        public const string ViewId = "ExportDVDView";

        public ExportDVDView()
        {
            _userControl = new ExportDVDControl();
        }

        public UInt64 FreeSpace
        {
            get
            {
                return ExportDVDModel.FreeSpace;
            }
        }

        public UInt64 UsedSpace
        {
            get
            {
                return ExportDVDModel. UsedSpace;
            }
        }

        public uint FreePlayTime
        {
            get
            {
                return ExportDVDModel.FreePlayTime;
            }
        }

        public uint UsedPlayTime
        {
            get
            {
                return ExportDVDModel.UsedPlayTime;
            }
        }

        public uint MediaPlayTime
        {
            get
            {
                return ExportDVDModel.MediaPlayTime;
            }
        }

        public UInt64 MediaSize
        {
            get
            {
                return ExportDVDModel.MediaSize;
            }
        }

        public uint VideoQuality
        {
            get
            {
                return ExportDVDModel.VideoQuality;
            }
        }

        /// <summary>
        /// Asks the model to select the value first; if the model's selection still differs
        /// afterwards, the value is assigned directly.
        /// </summary>
        public ExportParameterValue SelectedTargetSizeType
        {
            get
            {
                return ExportDVDModel.SelectedTargetSizeType;
            }
            set
            {
                ExportDVDModel.SelectTargetSizeType(value);
                if (!object.Equals(ExportDVDModel.SelectedTargetSizeType,value))
                {
                    ExportDVDModel.SelectedTargetSizeType = value;
                }
            }
        }

        public ObservableCollection<ExportParameterValue> TargetSizeTypes
        {
            get
            {
                return ExportDVDModel.TargetSizeTypes;
            }
        }

        public bool IsEnoughSpace
        {
            get
            {
                return ExportDVDModel.IsEnoughSpace;
            }
        }

        public string DiscName
        {
            get
            {
                return ExportDVDModel.DiscName;
            }
            // Goes through the model's select method rather than a property setter; name cleanup
            // happens in the lost-focus handler, not here.
            set
            {
                ExportDVDModel.SelectDiscname(value);
            }
        }

        public IList<IExportDeviceWriter> ExportDeviceWriters
        {
            get
            {
                return ExportDVDModel.ExportDeviceWriters;
            }
        }

        public string SelectedDeviceWriterDescription
        {
            get
            {
                return ExportDVDModel.SelectedDeviceWriterDescription;
            }
        }

        public Braveren.TaltaNia.IExportDeviceWriter SelectedExportDeviceWriter
        {
            get
            {
                return ExportDVDModel.SelectedExportDeviceWriter;
            }
            set
            {
                ExportDVDModel.SelectDeviceWriter(value);
            }
        }

        /// <summary>
        /// Every pass-through property reads the model through this cast, so they all depend on the
        /// assigned model implementing IExportDVDModel.
        /// </summary>
        public IExportDVDModel ExportDVDModel
        {
            get
            {
                return  Model as IExportDVDModel;
            }
        }

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Looks up the view registered as TargetDriveView from the root and shows its element in
        /// the presenter. Content is cleared first so the element is set again even if the
        /// presenter already held it.
        /// </summary>
        void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            IView targetDriveView = FindRootView().FindView("TargetDriveView", false);
            _userControl.TargetDrivePresenter.Content = null;
            _userControl.TargetDrivePresenter.Content = targetDriveView.UIElement;
        }

        /// <summary>
        /// Relays the model's change name unchanged; because the control's DataContext is this
        /// view, bound pass-through properties re-read the model.
        /// </summary>
        void OnExportDVDModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Handlers are attached before base initialization, and the data context is set here so
        /// bindings resolve against this view's properties.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            ExportDVDModel.PropertyChanged += new PropertyChangedEventHandler(OnExportDVDModelPropertyChanged);
            _userControl.Loaded += new RoutedEventHandler(OnUserControlLoaded);
            _userControl.DiscNameTextBox.LostFocus += new RoutedEventHandler(OnDiscNameTextBoxLostFocus);
            _userControl.DataContext = this;
            base.Initialize(info);
        }

        /// <summary>
        /// Builds one array: the platform's invalid file-name characters, followed by the ampersand
        /// and the apostrophe.
        /// </summary>
        char[] GetInvalidChars()
        {
            int invChars = System.IO.Path.GetInvalidFileNameChars().Length;
            char[] extraChars = "&\'".ToCharArray();
            char[] invalidChars = new char[invChars + extraChars.Length];
            System.IO.Path.GetInvalidFileNameChars().CopyTo(invalidChars, 0);
            System.Array.Copy(extraChars, 0, invalidChars, invChars, extraChars.Length);
            return invalidChars;
        }

        /// <summary>
        /// Removes every occurrence of each invalid character, one character at a time. Example on
        /// Windows: "Disc?1&amp;2" loses '?' and '&amp;' and becomes "Disc12". Null or empty input
        /// is returned as is.
        /// </summary>
        string MakeValidName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            string s = name;
            int i = 0;
            char[] invChars = GetInvalidChars();
            foreach (var c in invChars)
            {
                while ( ( i = s.IndexOf(c))>=0)
                {
                    s = s.Remove(i, 1);
                }
            }
            return s;
        }

        /// <summary>
        /// Stores the cleaned text through DiscName. If the text box itself is empty, the model's
        /// default disc name is stored instead, replacing the cleaned value.
        /// </summary>
        void OnDiscNameTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            DiscName = MakeValidName( _userControl.DiscNameTextBox.Text);
            if (string.IsNullOrEmpty(_userControl.DiscNameTextBox.Text))
            {
                DiscName = ExportDVDModel.DefaultDiscName;
            }
        }

        /// <summary>
        /// Detaches the same three handlers that Initialize attached; new delegates with the same
        /// target and method compare equal, so removal matches them.
        /// </summary>
        public override void Shutdown()
        {
            ExportDVDModel.PropertyChanged -= new PropertyChangedEventHandler(OnExportDVDModelPropertyChanged);
            _userControl.Loaded -= new RoutedEventHandler(OnUserControlLoaded);
            _userControl.DiscNameTextBox.LostFocus -= new RoutedEventHandler(OnDiscNameTextBoxLostFocus);
            base.Shutdown();
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();
        }

        ExportDVDControl _userControl;
        /// <summary>
        /// Starts enabled; the setter raises IsViewEnabled only when the value actually changes.
        /// </summary>
        bool _isViewEnabled = true;
        public bool IsViewEnabled
        {
            get
            {
                return _isViewEnabled;
            }
            set
            {
                if (value != _isViewEnabled)
                {
                    _isViewEnabled = value;
                    OnPropertyChanged("IsViewEnabled");
                }
            }
        }
    }
}
