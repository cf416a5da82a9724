using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// The options of the scene selection dialogs: where chapters are set (at regular intervals,
    /// at the timeline markers, only in the selected clips), where they return to and whether
    /// the menu's buttons are linked to them. A scene selection menu starts with its buttons
    /// linked.
    /// </summary>
    internal abstract class SceneSelCommonModel : CommandEnabledModel
    {
        private bool _isOptimalPositions = true;
        private MTime _optimalInterval;
        private bool _isLinkAtTimelineMarkersChecked;
        private bool _useOnlySelectedClips;
        private bool _isReturnAfterEveryChapter;
        private bool _linkChaptersToMenuButtons;

        protected SceneSelCommonModel(bool isMenuPartofSceneSelection, MTime defaultOptimalInterval, double frameRate)
        {
            _optimalInterval = defaultOptimalInterval;
            _linkChaptersToMenuButtons = isMenuPartofSceneSelection;
        }

        public bool IsOptimalPositions
        {
            get { return _isOptimalPositions; }
            set { _isOptimalPositions = value; OnPropertyChanged("IsOptimalPositions"); }
        }

        public MTime OptimalInterval
        {
            get { return _optimalInterval; }
            set { _optimalInterval = value; OnPropertyChanged("OptimalInterval"); }
        }

        public bool IsLinkAtTimelineMarkersChecked
        {
            get { return _isLinkAtTimelineMarkersChecked; }
            set { _isLinkAtTimelineMarkersChecked = value; OnPropertyChanged("IsLinkAtTimelineMarkersChecked"); }
        }

        public bool UseOnlySelectedClips
        {
            get { return _useOnlySelectedClips; }
            set { _useOnlySelectedClips = value; OnPropertyChanged("UseOnlySelectedClips"); }
        }

        public bool IsReturnAfterEveryChapter
        {
            get { return _isReturnAfterEveryChapter; }
            set { _isReturnAfterEveryChapter = value; OnPropertyChanged("IsReturnAfterEveryChapter"); }
        }

        public bool LinkChaptersToMenuButtons
        {
            get { return _linkChaptersToMenuButtons; }
            set { _linkChaptersToMenuButtons = value; OnPropertyChanged("LinkChaptersToMenuButtons"); }
        }
    }

    /// <summary>
    /// The options of a new scene selection menu.
    /// </summary>
    internal class SceneSelCreateMenuModel : SceneSelCommonModel
    {
        public SceneSelCreateMenuModel(MTime defaultOptimalInterval, double frameRate)
            : base(true, defaultOptimalInterval, frameRate)
        {
        }
    }
}
