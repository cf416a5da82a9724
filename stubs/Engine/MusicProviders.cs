// Stand-in for the native media engine, which is outside this code: the music providers that its
// soundstage service installs (the providers are the engine's plug-ins). The scored music provider
// holds a small catalogue in memory: styles, their songs, and the versions of a song (a short one
// only for lengths under half a minute); it keeps the current choice, makes a selection's name and
// length from it, and plays a preview for the selection's length (no sound device is driven). The
// outside music application, a host program that is not in this code, has a plain stand-in in its
// provider: started, it runs until it is closed, showing its window (MusicApplicationWindow.cs), and
// what its user chooses in it (a song and its length) becomes the selection that it reports.
// Members that no code calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    /// <summary>
    /// A style, song or version of the catalogue.
    /// </summary>
    public class MusicElement : ISoundstageElementDescription
    {
        public MusicElement(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Description { get { return Name; } }
    }

    /// <summary>
    /// What the providers share: the settings the editors hand them, no events of an outside
    /// application's choice (the outside application's provider has its own), and the members
    /// that no code calls.
    /// </summary>
    public abstract class ProviderBase
    {
        public string Organization { get; set; }
        public string ScratchDirectory { get; set; }
        public string ExtUiTargetId { get; set; }
        public string ExtUiTargetDescription { get; set; }
        public bool ExtUiRenderEnable { get; set; }

        public event EventHandler<SoundstageSelectionEventArgs> ExtUiSelectionComplete { add { } remove { } }
        public event EventHandler<SoundstageSaveEventArgs> ExtUiSaveRequest { add { } remove { } }

        public SoundstageRenderState RenderState { get { throw new NotSupportedException(); } }
        public float RenderCompletionProgress { get { throw new NotSupportedException(); } }
        public IList<ISoundstageElementDescription> OrganizationNames { get { throw new NotSupportedException(); } }
        public bool StartRender(string destination_file) { throw new NotSupportedException(); }
        public bool CancelRender() { throw new NotSupportedException(); }
        public bool NotifyCdInserted(int drive_index) { throw new NotSupportedException(); }
        public bool NotifyCdRemoved(int drive_index) { throw new NotSupportedException(); }
        public bool DisplayProviderAbout() { throw new NotSupportedException(); }
        public bool GetMoreContent() { throw new NotSupportedException(); }
    }

    public class MusicProvider : ProviderBase, ISoundstageProvider
    {
        public static readonly Guid ProviderId = new Guid("6d1f8b42-3a95-4c07-b2e6-9e4a7c05d813");

        private const string Style = "Style";
        private const string Song = "Song";
        private const string Version = "Version";
        private static readonly string[] Categories = { Style, Song, Version };

        /// <summary>
        /// The songs of each style, with their full length in seconds.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, double>> Catalogue = new Dictionary<string, Dictionary<string, double>>
        {
            { "Acoustic", new Dictionary<string, double> { { "Morning walk", 95 }, { "Campfire", 140 } } },
            { "Electronic", new Dictionary<string, double> { { "Night drive", 120 }, { "Pulse", 75 } } },
            { "Orchestral", new Dictionary<string, double> { { "Overture", 180 }, { "Horizons", 110 } } },
        };

        private readonly Dictionary<string, string> _current = new Dictionary<string, string>();
        private MTime _duration = MTime.Unassigned;
        private DateTime? _playing;

        public Guid ID { get { return ProviderId; } }
        public string Name { get { return "Scored music"; } }
        public SoundstageProviderState State { get { return SoundstageProviderState.OK; } }
        public bool HasExternalUi { get { return false; } }

        public IList<ISoundstageElementDescription> CategoryNames
        {
            get { return Categories.Select(c => (ISoundstageElementDescription)new MusicElement(c)).ToList(); }
        }

        private static IList<ISoundstageElementDescription> Elements(IEnumerable<string> names)
        {
            return names.Select(n => (ISoundstageElementDescription)new MusicElement(n)).ToList();
        }

        private IEnumerable<string> Names(string category)
        {
            switch (category)
            {
                case Style:
                    return Catalogue.Keys;
                case Song:
                    string style = GetCurrentSelection(Style);
                    return style == null ? new string[0] : (IEnumerable<string>)Catalogue[style].Keys;
                case Version:
                    return GetCurrentSelection(Song) == null ? new string[0] : (double)SelectionDuration < 30 ? new[] { "Short", "Full", "Loop" } : new[] { "Full", "Loop" };
                default:
                    return new string[0];
            }
        }

        public IList<ISoundstageElementDescription> GetCategoryList(string category_name)
        {
            return Elements(Names(category_name));
        }

        /// <summary>
        /// The choice in the category, while it is among the category's elements (a choice of an
        /// earlier category decides them); null otherwise.
        /// </summary>
        public string GetCurrentSelection(string category_name)
        {
            string name;
            return _current.TryGetValue(category_name, out name) && Names(category_name).Contains(name) ? name : null;
        }

        public bool SetCurrentSelection(string category_name, string element_name)
        {
            if (!Names(category_name).Contains(element_name))
                return false;
            _current[category_name] = element_name;
            return true;
        }

        /// <summary>
        /// The choices of the categories, one a line; empty while no version is chosen.
        /// </summary>
        public string SelectionCookie
        {
            get { return GetCurrentSelection(Version) == null ? string.Empty : string.Join("\n", Categories.Select(GetCurrentSelection)); }
            set
            {
                _current.Clear();
                string[] names = (value ?? string.Empty).Split('\n');
                for (int i = 0; names.Length == Categories.Length && i < names.Length; i++)
                    SetCurrentSelection(Categories[i], names[i]);
            }
        }

        /// <summary>
        /// The song and its version; the provider's name while no song is chosen.
        /// </summary>
        public string SelectionName
        {
            get
            {
                string song = GetCurrentSelection(Song);
                string version = GetCurrentSelection(Version);
                return song == null ? Name : version == null ? song : song + " (" + version + ")";
            }
        }

        /// <summary>
        /// The length asked for; without one, the chosen song's full length (a minute while none
        /// is chosen).
        /// </summary>
        public MTime SelectionDuration
        {
            get
            {
                if (_duration.IsAssigned && !_duration.IsInfinity && _duration > 0)
                    return _duration;
                string style = GetCurrentSelection(Style);
                string song = GetCurrentSelection(Song);
                return new MTime(song == null ? 60 : Catalogue[style][song]);
            }
            set { _duration = value; }
        }

        /// <summary>
        /// A preview plays from its start until it is stopped or the selection's length has gone.
        /// </summary>
        public SoundstagePlayState PreviewPlayState
        {
            get
            {
                return _playing != null && (DateTime.Now - _playing.Value).TotalSeconds < (double)SelectionDuration
                    ? SoundstagePlayState.Playing : SoundstagePlayState.Stopped;
            }
        }

        /// <summary>
        /// Plays the chosen song; false while none is chosen.
        /// </summary>
        public bool Play()
        {
            _playing = GetCurrentSelection(Song) == null ? (DateTime?)null : DateTime.Now;
            return _playing != null;
        }

        public bool Stop()
        {
            _playing = null;
            return true;
        }

        /// <summary>
        /// It has no outside application to start.
        /// </summary>
        public bool ExtUiActivate(bool blocking_mode) { return false; }
        public bool ExtUiDeactivate() { return false; }
    }

    /// <summary>
    /// The provider of the outside music application, with a plain stand-in of the application:
    /// started, it runs until it is closed (one at a time), showing the song of the cookie it was
    /// given in its window; its user's choice, a song and its length, becomes the selection (the
    /// cookie names both), which it reports, as it reports a close without a choice (no cookie).
    /// </summary>
    public class OutsideMusicProvider : ProviderBase, ISoundstageProvider
    {
        public static readonly Guid ProviderId = new Guid("FD65071A-F7D3-4c33-8BAD-AB1B95DDB7A8");

        private bool _running;
        private Action _closeWindow;    // while the application shows its window

        public Guid ID { get { return ProviderId; } }
        public string Name { get { return "Music application"; } }
        public SoundstageProviderState State { get { return SoundstageProviderState.OK; } }
        public bool HasExternalUi { get { return true; } }
        public string SelectionCookie { get; set; }
        public MTime SelectionDuration { get; set; }

        public new event EventHandler<SoundstageSelectionEventArgs> ExtUiSelectionComplete;

        /// <summary>
        /// The song the cookie names; the provider's name while there is none.
        /// </summary>
        public string SelectionName
        {
            get { return string.IsNullOrEmpty(SelectionCookie) ? Name : SelectionCookie.Split('\n')[0]; }
        }

        /// <summary>
        /// Starts the application, whose window shows over the program's; false while it runs
        /// already. A process with no window gets none (Choose and Cancel answer as its buttons
        /// do).
        /// </summary>
        public bool ExtUiActivate(bool blocking_mode)
        {
            bool started = !_running;
            _running = true;
            if (started && Process.GetCurrentProcess().MainWindowHandle != IntPtr.Zero)
                _closeWindow = OpenWindow();
            return started;
        }

        /// <summary>
        /// Shows the application's window (Windows Forms is loaded only then); what closes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Action OpenWindow()
        {
            MusicApplicationWindow window = new MusicApplicationWindow(this);
            window.Show();
            return window.Close;
        }

        /// <summary>
        /// Closes the application; false when it was not running.
        /// </summary>
        public bool ExtUiDeactivate()
        {
            bool wasRunning = _running;
            _running = false;
            if (_closeWindow != null)
                _closeWindow();
            _closeWindow = null;
            return wasRunning;
        }

        /// <summary>
        /// The user chooses the song and its length in the running application and confirms (its
        /// window's OK); false while it is not running.
        /// </summary>
        public bool Choose(string song, MTime length)
        {
            if (!_running)
                return false;
            SelectionCookie = song + "\n" + ((double)length).ToString("R", CultureInfo.InvariantCulture);
            SelectionDuration = length;
            return Report(SelectionCookie);
        }

        /// <summary>
        /// The user closes the running application without a choice (its window's Cancel).
        /// </summary>
        public bool Cancel()
        {
            return _running && Report(string.Empty);
        }

        private bool Report(string cookie)
        {
            EventHandler<SoundstageSelectionEventArgs> handler = ExtUiSelectionComplete;
            if (handler != null)
                handler(this, new SoundstageSelectionEventArgs(ExtUiTargetId, cookie, SelectionDuration));
            return true;
        }

        public SoundstagePlayState PreviewPlayState { get { throw new NotSupportedException(); } }
        public IList<ISoundstageElementDescription> CategoryNames { get { throw new NotSupportedException(); } }
        public IList<ISoundstageElementDescription> GetCategoryList(string category_name) { throw new NotSupportedException(); }
        public string GetCurrentSelection(string category_name) { throw new NotSupportedException(); }
        public bool SetCurrentSelection(string category_name, string element_name) { throw new NotSupportedException(); }
        public bool Play() { throw new NotSupportedException(); }
        public bool Stop() { throw new NotSupportedException(); }
    }
}
