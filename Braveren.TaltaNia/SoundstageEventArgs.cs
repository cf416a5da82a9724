/*
 * Defines two read-only event argument types, one describing a selection by target, cookie and
 * duration, the other describing a save by display name, cookie and default duration.
 */
using System;

namespace Braveren.TaltaNia
{
    public class SoundstageSelectionEventArgs : EventArgs
    {
        private string  _target_id = null;
        private string  _selection_cookie = null;
        private MTime   _selection_duration;

        /// <summary>
        /// Leaves both strings null and the duration at MTime's default, so handlers must cope with
        /// an empty selection.
        /// </summary>
        public SoundstageSelectionEventArgs()
        {
            // nothing more to do.
        }

        /// <summary>
        /// Arguments are stored as given, without validation.
        /// </summary>
        public SoundstageSelectionEventArgs(string targetId, string cookie, MTime duration)
        {
            _target_id = targetId;
            _selection_cookie = cookie;
            _selection_duration = duration;
        }

        //
        // Read-Only properties.
        //
        public string TargetId
        {
            get { return _target_id;}
        }
        public string SelectionCookie
        {
            get { return _selection_cookie;}
        }
        public MTime  SelectionDuration
        {
            get { return _selection_duration;}
        }
    }

    public class SoundstageSaveEventArgs : EventArgs
    {
        private string  _display_name = null;
        private string  _selection_cookie = null;
        private MTime   _default_duration;

        /// <summary>
        /// There is no parameterless form, so every save argument is built with a name, cookie and
        /// duration, though either string may be null.
        /// </summary>
        public SoundstageSaveEventArgs(string displayName, string cookie, MTime duration)
        {
            _display_name = displayName;
            _selection_cookie = cookie;
            _default_duration = duration;
        }

        //
        // Read-Only properties.
        //
        public string DisplayName
        {
            get { return _display_name;}
        }
        public string SelectionCookie
        {
            get { return _selection_cookie;}
        }
        public MTime  DefaultDuration
        {
            get { return _default_duration;}
        }
    }
}
