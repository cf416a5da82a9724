using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal class BrowserHorizontalSoftScrollInfo : SoftScrollInfo
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);

            //if this is a browser, then force the scroll range to end on a group boundary
            BrowserGroupPanel browserGroupPanel = ContentElement as BrowserGroupPanel;
            if (browserGroupPanel != null && browserGroupPanel.ColumnWidth > 0)
            {
                size.Width = (Math.Floor(size.Width / browserGroupPanel.ColumnWidth) * browserGroupPanel.ColumnWidth);
            }
            
            return size;
        }

        public override void SetHorizontalOffset(double offset)
        {
            //if this is a browser, make sure that we don't apply a horizontal offset that is out of range
            BrowserGroupPanel browserGroupPanel = ContentElement as BrowserGroupPanel;
            if (browserGroupPanel != null)
            {
                double numColumns = Math.Round(offset / browserGroupPanel.ColumnWidth);
                double columnWidth = browserGroupPanel.ColumnWidth;

                double currentJaggedOffset = browserGroupPanel.ActualWidth - ActualWidth; //the difference in widths between the 2 can be non zero if the width is not multiple of the column width
                double maxJaggedOffset = Math.Min(offset, currentJaggedOffset);
                base.SetHorizontalOffset(maxJaggedOffset);
            }
        }

        public override void LineLeft()
        {
            BrowserGroupPanel browserGroupPanel = ContentElement as BrowserGroupPanel;
            if (browserGroupPanel != null)
            {
                double offset = HorizontalOffset - Math.Floor((((ActualWidth / browserGroupPanel.ColumnWidth) - 1) / 2)) * browserGroupPanel.ColumnWidth;
                SetHorizontalOffset(Math.Max(offset, 0));
            }
        }

        public override void LineRight()
        {
            BrowserGroupPanel browserGroupPanel = ContentElement as BrowserGroupPanel;
            if (browserGroupPanel != null)
            {
                double offset = HorizontalOffset + Math.Floor((((ActualWidth / browserGroupPanel.ColumnWidth) - 1) / 2)) * browserGroupPanel.ColumnWidth;
                //SetHorizontalOffset takes care of limiting the range
                SetHorizontalOffset(offset);
            }
        }
    }

#if false   // generated from the XAML, which builds these members now
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    internal class RatingControl : UserControl, IComponentConnector
#else
    /// <summary>
    /// The rating filter of the library (RichLibraryCommon/RatingControl.xaml).
    /// </summary>
    internal partial class RatingControl : UserControl
#endif
    {
#if false   // generated from the XAML, which builds these members now
        internal RatingControl @this;
        private bool _contentLoaded;

#endif
        private MediaLibraryModel LibModel
        {
            get
            {
                return DataContext as MediaLibraryModel;
            }
        }

        public RatingControl()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(CmdSetRatingFilterMode, ExecuteSetRatingFilterMode));
        }

        void ExecuteSetRatingFilterMode(object sender, ExecutedRoutedEventArgs e)
        {
            MediaLibraryModel mediaLibModel = LibModel;
            if (mediaLibModel != null)
            {
                mediaLibModel.CurrentViewFilter.RatingMode = (RatingMode)e.Parameter;
            }
        }
        public static RoutedCommand CmdSetRatingFilterMode = new RoutedCommand();
#if false   // generated from the XAML, which builds these members now
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/X_MediaBrowserComponents;component/richlibrarycommon/ratingcontrol.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    @this = (RatingControl)target;
                    return;
                default:
                    _contentLoaded = true;
                    return;
            }
        }
#endif
    }

    [ValueConversion(typeof(RatingMode), typeof(string))]
    public class RatingModeToStringConverter : IValueConverter
    {
        static Dictionary<RatingMode, string> s_Dict;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = null;
            NameDictionary.TryGetValue((RatingMode)value, out result);
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        static Dictionary<RatingMode, string> NameDictionary
        {
            get
            {
                if (s_Dict == null)
                {
                    s_Dict = new Dictionary<RatingMode, string>();
                    s_Dict.Add(RatingMode.LessOrEqual, StringTranslator.GetString("RatingMode.LessOrEqual"));
                    s_Dict.Add(RatingMode.Equal, StringTranslator.GetString("RatingMode.Equal"));
                    s_Dict.Add(RatingMode.GreaterOrEqual, StringTranslator.GetString("RatingMode.GreaterOrEqual"));
                }
                return s_Dict;
            }
        }
    }

#if false   // generated from the XAML, which builds these members now
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class AddNewTagView : UserControlView, IComponentConnector
#else
    /// <summary>
    /// The button that adds a collection (Tagging/Controls/AddNewTagView.xaml).
    /// </summary>
    public partial class AddNewTagView : UserControlView
#endif
    {
#if false   // generated from the XAML, which builds these members now
        internal Button addButton;
        private bool _contentLoaded;

#endif
        public override string ViewName
        {
            get
            {
                HierarchicalTagEditorModel model = Model as HierarchicalTagEditorModel;
                if (model.IsSystemTagConfigured)
                    return "GlobalSysTagEditorAddNew";
                return "GlobalTagEditorAddNew";
            }
        }

        public AddNewTagView()
        {
            InitializeComponent();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            CreateNewTag();
        }

        private void CreateNewTag()
        {
            // add new tag or tagparent button pressed show panel for specifying tagname first
            LibraryCollectionsConnector.CreateNewCollectionDialog(StringTranslator.GetString("newCollectionWindowTitleString"),
                DataContext as TagEditorModel, Screen.PointToNormalizedScreen(addButton, new Point(-2, -2)), null);
        }
#if false   // generated from the XAML, which builds these members now
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/X_MediaBrowserComponents;component/tagging/controls/addnewtagview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    addButton = (Button)target;
                    addButton.Click += new RoutedEventHandler(OnClick);
                    return;
                default:
                    _contentLoaded = true;
                    return;
            }
        }
#endif
    }

#if false   // generated from the XAML, which builds these members now
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class SceneDetectionWindow : BraverenWindow, IComponentConnector
#else
    /// <summary>
    /// The window that detects or removes the scenes of videos (Scenes/SceneDetectionWindow.xaml).
    /// </summary>
    public partial class SceneDetectionWindow : BraverenWindow
#endif
    {
#if false   // generated from the XAML, which builds these members now
        internal TextBlock detectScenesQuestion;
        internal ListBox itemListBox;
        internal TextBlock canDetectText;
        internal TextBlock progressText;
        internal ProgressBar progressBar;
        internal CheckBox enterScenesViewCheckBox;
        internal Button startStopButton;
        private bool _contentLoaded;

#endif
        public bool RemoveScenes { get; set; }

        private SceneDetectionModel DetectionModel
        {
            get
            {
                return DataContext as SceneDetectionModel;
            }
        }

        public SceneDetectionWindow()
        {
            InitializeComponent();

            startStopButton.Content = StringTranslator.GetString("SceneDetection.StartButtonString");
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DetectionModel.DetectionEnded -= OnDetectionEnded;

        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ResDebug.wPrintf(6u, 23u, "Scene detection: window loaded\n");

            DetectionModel.UiDispatcher = Dispatcher;
            DetectionModel.DetectionEnded += OnDetectionEnded;

            if (DetectionModel.DetectionEndedWithReason != DetectionEndedReason.NotEnded)
            {
                ResDebug.wPrintf(6u, 23u, "Scene detection: already finished\n");
                HandleDetectionEnded(DetectionModel.DetectionEndedWithReason);
                return;
            }

            if (RemoveScenes)
            {
                detectScenesQuestion.Text = StringTranslator.GetString("SceneDetection.RemoveScenesQuestionString");
                DetectionModel.DetectionType = SceneDetectionType.None;
            }
            else
            {
                string detectionType = "";

                switch (DetectionModel.DetectionType)
                {
                    case SceneDetectionType.Content:
                        detectionType = StringTranslator.GetString("SceneDetection.ContentString");
                        break;
                    case SceneDetectionType.DateAndTime:
                        detectionType = StringTranslator.GetString("SceneDetection.DateAndTimeString");
                        break;
                    case SceneDetectionType.Interval:
                        detectionType = String.Format(StringTranslator.GetString("SceneDetection.TimeIntervalString"), 
							TimeStringFormatter.SecondsToTimeStringWithFrames(DetectionModel.TimeIntervalSeconds, DetectionModel.TimeIntervalFrameRate));
                        break;
                }
                if (DetectionModel.IsAutoDetecting)
                {
                    detectScenesQuestion.Text = StringTranslator.GetString("SceneDetection.DetectingScenesString");
                }
                else
                    detectScenesQuestion.Text = String.Format(StringTranslator.GetString("SceneDetection.DetectScenesQuestionString"), detectionType);
            }
            enterScenesViewCheckBox.IsEnabled = !RemoveScenes && DetectionModel.IsScenesViewAvailable;

            if (DetectionModel.IsAutoDetecting)
            {
                Start();
            }
        }

        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DetectionModel != null && DetectionModel.IsDetectionRunning)
            {
                // cancel close and then act after dispatch
                e.Cancel = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)Stop);
            }
        }

        void OnStartStopClicked(object sender, RoutedEventArgs e)
        {
            if (DetectionModel.IsDetectionRunning)
            {
                Stop();
            }
            else
            {
                Start();
            }
        }

        void Start()
        {
            var model = DetectionModel;
            if (RemoveScenes)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(o => model.RemoveScenes());
            }
            else
            {
                System.Threading.ThreadPool.QueueUserWorkItem(o => model.DetectScenes());
            }
            startStopButton.Content = StringTranslator.GetString("SceneDetection.CancelButtonString");
            progressBar.Visibility = Visibility.Visible;
        }

        void Stop()
        {
            MessageBoxResult result = BraverenMessageBox.Show(this,
                StringTranslator.GetString("SceneDetection.DetectScenesCancelQuestionString"),
                StringTranslator.GetString("SceneDetection.DetectScenesCancelCaptionString"), MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                DetectionModel.CancelDetection();
                startStopButton.IsEnabled = false;
            }
        }

        void OnDetectionEnded(object sender, DetectionEndedEventArgs e)
        {
            ResDebug.wPrintf(6u, 23u, string.Format("Scene detection: got DetectionEnded event: {0}\n", e.Reason));
            HandleDetectionEnded(e.Reason);
        }

        void HandleDetectionEnded(DetectionEndedReason reason)
        {
            switch (reason)
            {
                case DetectionEndedReason.Failed:
                    BraverenMessageBox.Show(this, StringTranslator.GetString("SceneDetection.DetectScenesFailedString"));
                    Close();
                    break;
                case DetectionEndedReason.Canceled:
                    Close();
                    break;
                case DetectionEndedReason.AllSucceeded:
                    if (enterScenesViewCheckBox.IsChecked == true)
                    {
                        DetectionModel.EnterScenesView();
                    }
                    Close();
                    break;
                default:
                    break;
            }
        }

#if false   // generated from the XAML, which builds these members now
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/X_MediaBrowserComponents;component/scenes/scenedetectionwindow.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((SceneDetectionWindow)target).Loaded += new RoutedEventHandler(OnLoaded);
                    ((SceneDetectionWindow)target).Unloaded += new RoutedEventHandler(OnUnloaded);
                    ((SceneDetectionWindow)target).Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
                    return;
                case 2:
                    detectScenesQuestion = (TextBlock)target;
                    return;
                case 3:
                    itemListBox = (ListBox)target;
                    return;
                case 4:
                    canDetectText = (TextBlock)target;
                    return;
                case 5:
                    progressText = (TextBlock)target;
                    return;
                case 6:
                    progressBar = (ProgressBar)target;
                    return;
                case 7:
                    enterScenesViewCheckBox = (CheckBox)target;
                    return;
                case 8:
                    startStopButton = (Button)target;
                    startStopButton.Click += new RoutedEventHandler(OnStartStopClicked);
                    return;
                default:
                    _contentLoaded = true;
                    return;
            }
        }
#endif
    }

    internal class RelinkMissingMediaView : View
    {
        private FrameworkElement _missingMediaCtrl;

        public RelinkMissingMediaView()
        {
            _missingMediaCtrl = new RelinkMissingMediaControl();
        }

        public override string ViewName
        {
            get
            {
                return "RelinkMissingMediaView";
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _missingMediaCtrl;
            }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            var viewModel = new RelinkMissingMediaViewModel((RelinkMissingMediaModel)Model, CloseWindow);
            _missingMediaCtrl.DataContext = viewModel;
        }

        private void CloseWindow(bool allRelinked)
        {
            Window.GetWindow(UIElement).DialogResult = allRelinked;
        }
    }

    /// <summary>
    /// Media Library Configuration
    /// </summary>
    public class MediaLibraryViewConfig : IMediaLibraryViewConfig, IPublicInterface
    {
        Dictionary<uint, ImageSource> _assetTypePlaceholders = new Dictionary<uint, ImageSource>();
        ImageSource _defaultPlaceholder;

        static MediaLibraryViewConfig _instance;

        public string Description
        {
            get
            {
                return "Media Library Configuration";
            }
        }

        public void SetThumbnailPlaceholder(AssetTypeSet assetTypes, ImageSource imageSource)
        {
            foreach (uint assetType in assetTypes)
            {
                _assetTypePlaceholders[assetType] = imageSource;
            }
        }

        public void SetThumbnailPlaceholderFromAppResources(AssetTypeSet assetTypes, string imageSourceResourceKey)
        {
            ImageSource imageSource = Application.Current.FindResource(imageSourceResourceKey) as ImageSource;

            if (imageSource != null)
            {
                SetThumbnailPlaceholder(assetTypes, imageSource);
            }
        }

        internal static MediaLibraryViewConfig Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MediaLibraryViewConfig();

                return _instance;
            }
        }

        internal MediaLibraryViewConfig()
        {
            _defaultPlaceholder = Application.Current.FindResource("Skin02_LibThumbUndefined_Image") as ImageSource;

            AddPlaceholderFromResource(AssetDbHelper.GetTypeId("Picture"), "Skin02_LibThumbImage_Image");
            AddPlaceholderFromResource(AssetDbHelper.GetTypeId("Video"), "Skin02_LibThumbVideo_Image");
            AddPlaceholderFromResource(AssetDbHelper.GetTypeId("Audio"), "Skin02_LibThumbMusic_Image");
            AddPlaceholderFromResource(AssetDbHelper.GetTypeId("Transition"), "Skin02_LibThumbTransitions_Image");
            AddPlaceholderFromResource(AssetDbHelper.GetTypeId("Filter"), "Skin02_LibThumbEffects_Image");
        }

        void AddPlaceholderFromResource(uint assetType, string resource)
        {
            _assetTypePlaceholders.Add(assetType, Application.Current.FindResource(resource) as ImageSource);
        }

        internal ImageSource GetThumbnailPlaceholder(uint assetType)
        {
            ImageSource imageSource = null;
            if (_assetTypePlaceholders.TryGetValue(assetType, out imageSource))
                return imageSource;

            return _defaultPlaceholder;
        }
    }

    /// <summary>
    /// Implements a specialized tree node with selection state
    /// </summary>
    public class GroupTreeNode : TreeNode, ICloneable
    {
        private bool _selected;
        private bool _isExpanded;

        public object Clone()
        {
            GroupTreeNode cloned = new GroupTreeNode();
            cloned.CopyFrom(this);
            cloned._selected = _selected;
            cloned._isExpanded = _isExpanded;
            return cloned;
        }

        public GroupTreeNode()
            : base()
        {
        }

        public GroupTreeNode(string name)
            : base(name)
        {
        }

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public string FullPathMissing
        {
            get
            {
                return FullPath + " " + StringTranslator.GetString("unavailableMediaString");
            }
        }

        public bool IsSubNodeSelected
        {
            get
            {
                return FindSelectedNodeRec(Children);
            }
        }

        public bool IsNodeExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsNodeExpanded");
                }
            }
        }

        private bool FindSelectedNodeRec(System.Collections.Generic.IEnumerable<TreeNode> nodes)
        {
            foreach (GroupTreeNode node in nodes)
            {
                if (node.IsSelected)
                {
                    return true;
                }
            }
            foreach (GroupTreeNode node in nodes)
            {
                if (FindSelectedNodeRec(node.Children))
                {
                    return true;
                }
            }
            return false;
        }

        public GroupValueRange ValueRange { get; set; }
    }

    [ValueConversion(typeof(uint), typeof(string))]
    class DbRecordIdGroupDescriptionConverter : IValueConverter
    {
        MediaLibraryModel _model;
        BrowserSortKey _groupKey;
        IAssetDbQuery _assetDbQuery;

        internal DbRecordIdGroupDescriptionConverter(MediaLibraryModel model, BrowserSortKey groupKey)
        {
            _model = model;
            _groupKey = groupKey;
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string assetGroupName = _assetDbQuery.GetGroupNameForRecord((uint)value, MediaBrowserBackEnd.ToDbSortKey(_groupKey));
            
            if (string.IsNullOrEmpty(assetGroupName))
            {
                switch(_groupKey)
                {
                    case BrowserSortKey.Collections:
                        return StringTranslator.GetString ("groupNotInCollectionString");
                    case BrowserSortKey.Tags:
                        return StringTranslator.GetString("groupNotTaggedString");
                    case BrowserSortKey.Rating:
                        return StringTranslator.GetString("notRatedString");
                    default:
                        return "<empty>";
                }
            }

            return assetGroupName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}
