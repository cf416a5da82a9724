/*
 * Wraps one SceneBoundary as a bindable list row and raises PropertyChanged for every value that
 * actually changes, including the derived Duration and ThumbnailTime. Start time and the hidden
 * and rehide flags are read from and written to the wrapped boundary itself. End time and the
 * selection flag live only in the row. Update copies a fresh boundary's values in through the same
 * setters, so listeners are notified only of real differences. SetNewIsHidden changes nothing
 * itself: it raises NewIsHidden with the row's index so another listener can decide what happens.
 */
using System;
using System.ComponentModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{    
    public class ScenesListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at -1, but every constructed row overwrites it with the index passed in.
        /// </summary>
        private int _iIdx = -1;
        /// <summary>
        /// Holds the start time and the hidden and rehide flags; the setters below write into it
        /// rather than into separate fields.
        /// </summary>
        private SceneBoundary _sInfo;   
        /// <summary>
        /// Not part of the boundary, so it is only ever set from outside through EndTime; Update
        /// leaves it alone.
        /// </summary>
        private double _EndTime;
        private bool _IsSceneSelected;

        public ScenesListItem(int iIdx, SceneBoundary sInfo)
        {
            _iIdx = iIdx;
            _sInfo = sInfo;
        }

        /// <summary>
        /// Refresh from Scene Boundary if item exists
        /// </summary>
        /// <param name="iIdx">new Index</param>
        /// <param name="sInfo">updated SceneInfo</param>
        /// <returns>true if any changes occured</returns>
        public bool Update(int iIdx, SceneBoundary sInfo)
        {            
            // The comparison must run before the assignments, because once the setters have run
            // every comparison would be equal and the method would always return false. Changes to
            // EndTime are not counted here.
            bool changed = this._iIdx != iIdx || this.IsHidden != sInfo.IsHidden || this.IsRehide != sInfo.bRehide || this.StartTime != sInfo.SceneStart.Seconds;

            this._iIdx = iIdx;
            // Assigning through the properties means each real change also raises its own
            // PropertyChanged events.
            this.StartTime = sInfo.SceneStart.Seconds;
            this.IsHidden = sInfo.IsHidden;
            this.IsRehide = sInfo.bRehide;

            return changed;
        }
                 
        public double ThumbnailTime
        {
            get
            {
                // An infinite scene start is shown as a thumbnail taken at 0 seconds.
                return _sInfo.SceneStart.IsInfinity ? 0.0 : _sInfo.SceneStart.Seconds;
            }
        }

        public double StartTime
        {
            get { return _sInfo.SceneStart.Seconds; }
            set {               
                if (_sInfo.SceneStart.Seconds != value)
                {
                    // The start is rebuilt as a new MTime from the seconds value. ThumbnailTime
                    // and Duration are announced as well because both are computed from the start.
                    _sInfo.SceneStart = new MTime(value);
                    OnPropertyChanged("StartTime");
                    OnPropertyChanged("ThumbnailTime");
                    OnPropertyChanged("Duration");
                }
            }
        }

        public double EndTime
        {
            get { return _EndTime; }
            set
            {
                // Duration is announced too, since it is EndTime minus StartTime. For example, a
                // start of 2.5 and an end of 7.0 give 4.5.
                if (_EndTime != value)
                {
                    _EndTime = value;
                    OnPropertyChanged("EndTime");
                    OnPropertyChanged("Duration");
                }
            }
        }

        public double Duration
        {
            // infinty has no duration
            get { return !OrigStartTime.IsInfinity ? _EndTime - StartTime : 0.0; }
        }

        public int Idx
        {
            get { return _iIdx; }
        }


        public MTime OrigStartTime
        {
            get { return _sInfo.SceneStart; }
        }

        public bool IsRehide
        {
            get { return _sInfo.bRehide; }

            set
            {
                if (_sInfo.bRehide != value)
                {
                    _sInfo.bRehide = value;
                    OnPropertyChanged("IsRehide");
                }
            }
        }

        public bool IsHidden
        {
            get { return _sInfo.IsHidden; }

            set
            {
                if (_sInfo.IsHidden != value)
                {
                    _sInfo.IsHidden = value;
                    OnPropertyChanged("IsHidden");

                }
            }
        }

        public bool IsSceneSelected
        {
            get { return _IsSceneSelected; }
            set
            {
                if (_IsSceneSelected != value)
                {
                    _IsSceneSelected = value;
                    OnPropertyChanged("IsSceneSelected");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check covers the case where nothing has subscribed yet.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public event SetNewIsHiddenEventArgsEventHandler NewIsHidden;
        /// <summary>
        /// Only raises the request, carrying the current Idx; IsHidden keeps its old value until it
        /// is set directly or by Update.
        /// </summary>
        public void SetNewIsHidden(bool bNewIsHidden)
        {
            if (NewIsHidden != null)
                NewIsHidden(this, new SetNewIsHiddenEventArgs(_iIdx, bNewIsHidden));
        }
    }
}
