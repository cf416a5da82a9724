using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Security;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public delegate void ModifyMarkerHandler(int index, string title, MTime position, MTime duration, string comment, int color, bool bCommit);
    public delegate void DeleteMarkerHandler(int index);

    /// <summary>
    /// One marker of a clip or sequence, in the time of the object that holds it.
    /// </summary>
    public class MarkersListItem : IMarkersListItem
    {
        public MarkersListItem(int index, MTime startTime, MTime duration, string title, string comment, int markerColor)
        {
            ItemIndex = index;
            StartTime = startTime;
            Duration = duration;
            Title = title;
            Comment = comment;
            MarkerColor = markerColor;
        }

        public int ItemIndex { get; private set; }
        public MTime StartTime { get; private set; }
        public MTime Duration { get; private set; }
        public string Title { get; private set; }
        public string Comment { get; private set; }
        public int MarkerColor { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
    }

    public class MarkerListProperties : INotifyPropertyChanged
    {
        private int _currentMarkerColorIdx;
        private bool _isMarkerUnderPlayhead;
        private bool _isListPanelActivated;

        /// <summary>
        /// The colour new markers get.
        /// </summary>
        public int CurrentMarkerColorIdx
        {
            get { return _currentMarkerColorIdx; }
            set { Set(ref _currentMarkerColorIdx, value, "CurrentMarkerColorIdx"); }
        }

        public bool IsMarkerUnderPlayhead
        {
            get { return _isMarkerUnderPlayhead; }
            set { Set(ref _isMarkerUnderPlayhead, value, "IsMarkerUnderPlayhead"); }
        }

        /// <summary>
        /// Whether the panel listing the markers is shown.
        /// </summary>
        public bool IsListPanelActivated
        {
            get { return _isListPanelActivated; }
            set { Set(ref _isListPanelActivated, value, "IsListPanelActivated"); }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The markers of a clip or sequence (refilled by MarkersCommandsHandler.UpdateList) and the
    /// navigation between them. Marker times are those of the object; the player's time is a
    /// marker time plus SeekOffset. A marker within one frame of PlayerPos is under the playhead.
    /// </summary>
    public class MarkerList : IMarkerList
    {
        private readonly ObservableCollection<MarkersListItem> _items = new ObservableCollection<MarkersListItem>();
        private readonly MarkerListProperties _properties = new MarkerListProperties();
        private MTime _playerPos = MTime.Unassigned;
        private MTime _seekToTime = MTime.Unassigned;
        private double _frameRate;

        public MarkerList()
        {
            SeekOffset = MTime.Zero;
            MarkIn = MTime.Unassigned;
            MarkOut = MTime.Unassigned;
            NextInsertMarkerIdx = 1;
        }

        /// <summary>
        /// Raised when a marker is to be changed or removed; the owner runs the command.
        /// </summary>
        public event ModifyMarkerHandler ModifyMarker;
        public event DeleteMarkerHandler DeleteMarker;
        public event PropertyChangedEventHandler PropertyChanged;

        public MarkersListItem this[int index] { get { return _items[index]; } }
        public MarkerListProperties Properties { get { return _properties; } }

        /// <summary>
        /// Seeks the player; its parameter is the time in seconds as a string.
        /// </summary>
        public System.Windows.Input.ICommand SeekCommand { get; set; }
        public MTime SeekOffset { get; set; }

        /// <summary>
        /// The part of the object in use; markers outside it are not gone to.
        /// </summary>
        public MTime MarkIn { get; set; }
        public MTime MarkOut { get; set; }

        /// <summary>
        /// The number the next marker's default title gets.
        /// </summary>
        public int NextInsertMarkerIdx { get; set; }

        public double FrameRate
        {
            get { return _frameRate; }
            set
            {
                _frameRate = value;
                UpdateMarkerUnderPlayhead();
            }
        }

        public MTime PlayerPos
        {
            get { return _playerPos; }
            set
            {
                _playerPos = value;
                UpdateMarkerUnderPlayhead();
            }
        }

        /// <summary>
        /// The player time the list last went to.
        /// </summary>
        public MTime SeekToTime
        {
            get { return _seekToTime; }
            set
            {
                _seekToTime = value;
                OnPropertyChanged("SeekToTime");
            }
        }

        private MTime FrameLength
        {
            get { return new MTime(_frameRate > 0 ? 1.0 / _frameRate : 0.0); }
        }

        private bool InRange(MTime time)
        {
            return (!MarkIn.IsAssigned || time >= MarkIn) && (!MarkOut.IsAssigned || time <= MarkOut);
        }

        private int MarkerUnderPlayhead()
        {
            if (!_playerPos.IsAssigned)
                return -1;
            for (int i = 0; i < _items.Count; i++)
            {
                MTime distance = _items[i].StartTime - _playerPos;
                if (distance >= 0.0 && (distance == 0.0 || distance < FrameLength))
                    return i;
            }
            return -1;
        }

        private void UpdateMarkerUnderPlayhead()
        {
            _properties.IsMarkerUnderPlayhead = MarkerUnderPlayhead() != -1;
        }

        /// <summary>
        /// Refills the list with the markers of the object.
        /// </summary>
        internal void SetMarkers(IEnumerable<MarkersListItem> markers)
        {
            _items.Clear();
            foreach (MarkersListItem marker in markers)
                _items.Add(marker);
            UpdateMarkerUnderPlayhead();
        }

        private void GoTo(MarkersListItem marker)
        {
            MTime target = marker.StartTime + SeekOffset;
            if (SeekCommand != null)
                SeekCommand.Execute(target.Seconds.ToString());
            SeekToTime = target;
        }

        /// <summary>
        /// Goes to the last marker (in range) that lies more than a frame before the playhead.
        /// </summary>
        public void GoToPrevious()
        {
            MarkersListItem previous = null;
            foreach (MarkersListItem marker in _items)
            {
                if (InRange(marker.StartTime) && _playerPos - marker.StartTime >= FrameLength && _playerPos - marker.StartTime > 0.0
                    && (previous == null || marker.StartTime > previous.StartTime))
                    previous = marker;
            }
            if (previous != null)
                GoTo(previous);
        }

        /// <summary>
        /// Goes to the first marker (in range) that lies more than a frame after the playhead.
        /// </summary>
        public void GoToNext()
        {
            MarkersListItem next = null;
            foreach (MarkersListItem marker in _items)
            {
                if (InRange(marker.StartTime) && marker.StartTime - _playerPos >= FrameLength && marker.StartTime - _playerPos > 0.0
                    && (next == null || marker.StartTime < next.StartTime))
                    next = marker;
            }
            if (next != null)
                GoTo(next);
        }

        /// <summary>
        /// The user changes the marker at this index of the list; while it is dragged bCommit is
        /// false.
        /// </summary>
        public void ChangeMarker(int index, string title, MTime position, MTime duration, string comment, int color, bool bCommit)
        {
            if (ModifyMarker != null)
                ModifyMarker(index, title, position, duration, comment, color, bCommit);
        }

        public void DeleteMarkerUnderPlayhead()
        {
            int index = MarkerUnderPlayhead();
            if (index != -1 && DeleteMarker != null)
                DeleteMarker(_items[index].ItemIndex);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Reads the markers of an object into a MarkerList and changes them with the engine's
    /// marker commands. A marker's title, comment and colour are its property, one tag each.
    /// </summary>
    public static class MarkersCommandsHandler
    {
        private const string TitleTag = "Title";
        private const string CommentTag = "Comment";
        private const string ColorTag = "Color";

        public static void UpdateList(IObjectSnapshot markerObject, MarkerList list)
        {
            var markers = new List<MarkersListItem>();
            if (markerObject != null)
            {
                uint count = markerObject.GetNumberOfMarkers();
                for (uint i = 0; i < count; i++)
                {
                    int color;
                    int.TryParse(markerObject.GetMarkerProperty(i, ColorTag), NumberStyles.Integer, CultureInfo.InvariantCulture, out color);
                    markers.Add(new MarkersListItem((int)i, markerObject.GetMarkerPosition(i), markerObject.GetMarkerDuration(i),
                        markerObject.GetMarkerProperty(i, TitleTag), markerObject.GetMarkerProperty(i, CommentTag), color));
                }
            }
            list.SetMarkers(markers);
        }

        /// <summary>
        /// The property string of a marker: its title, comment and colour, each in its tag.
        /// </summary>
        private static string ComposeProperty(string title, string comment, int color)
        {
            return string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{0}><{2}>{3}</{2}><{4}>{5}</{4}>",
                TitleTag, SecurityElement.Escape(title ?? string.Empty),
                CommentTag, SecurityElement.Escape(comment ?? string.Empty),
                ColorTag, color);
        }

        private static T Create<T>() where T : class, ICommand
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            return registry == null ? null : registry.CreateCommand<T>();
        }

        public static bool AddMarker(ICommandSequence sequence, IObjectSnapshot markerObject, string title, MTime position, MTime duration, int color)
        {
            IObjectAddMarkerCommand command = Create<IObjectAddMarkerCommand>();
            if (command == null || sequence == null || markerObject == null || !command.SetObject(markerObject.ObjectId))
                return false;
            command.Position = position;
            command.Duration = duration;
            command.Property = ComposeProperty(title, null, color);
            return sequence.Execute(command);
        }

        /// <summary>
        /// An uncommitted change (while a marker is dragged) runs as a simulation.
        /// </summary>
        public static bool ModifyMarker(ICommandSequence sequence, IObjectSnapshot markerObject, MarkersListItem marker, string title,
            MTime position, MTime duration, string comment, int color, bool bCommit)
        {
            IObjectModifyMarkerCommand command = Create<IObjectModifyMarkerCommand>();
            if (command == null || sequence == null || markerObject == null || marker == null || !command.SetObject(markerObject.ObjectId))
                return false;
            command.Index = (uint)marker.ItemIndex;
            command.NewPosition = position;
            command.NewDuration = duration;
            command.NewProperty = ComposeProperty(title, comment, color);
            command.Simulate = !bCommit;
            return sequence.Execute(command);
        }

        public static bool DeleteMarker(ICommandSequence sequence, IObjectSnapshot markerObject, int index)
        {
            IObjectRemoveMarkerCommand command = Create<IObjectRemoveMarkerCommand>();
            if (command == null || sequence == null || markerObject == null || index < 0 || !command.SetObject(markerObject.ObjectId))
                return false;
            command.Index = (uint)index;
            return sequence.Execute(command);
        }
    }
}
