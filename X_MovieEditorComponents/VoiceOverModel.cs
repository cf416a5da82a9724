using System;
using System.IO;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum VoiceOverState
    {
        Idle,
        Recording,
        Paused
    }

    /// <summary>
    /// Records a voice-over from the audio input into a new file and, when the recording stops,
    /// puts the file into the library and inserts it as narration into the movie (the sequence)
    /// at the position the recording started at, through the movie's command sequence (so that
    /// it can be undone).
    /// </summary>
    public interface IVoiceOverModel : IModel
    {
        VoiceOverState State { get; }
        string FileName { get; set; }
        string Directory { get; set; }
        ISequence Sequence { get; set; }
        double RecordingPosition { get; set; }
        void SetDefaultFileName();
        void StartRecording();
        void PauseRecording();
        void StopRecording();
    }

    public class VoiceOverModel : CommandEnabledModel, IVoiceOverModel
    {
        private const ushort Channels = 2;
        private const ushort BitDepth = 16;
        private const ushort SampleRate = 48000;

        private VoiceOverState _state = VoiceOverState.Idle;
        private string _fileName;
        private string _directory;
        private ISequence _sequence;
        private double _recordingPosition = double.NaN;
        private IVoiceOverRecorder _recorder;
        private string _recordingPath;
        private double _recordingStart;

        public VoiceOverModel()
        {
            _directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Voice-over");
        }

        public VoiceOverState State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string Directory
        {
            get { return _directory; }
            set
            {
                _directory = value;
                OnPropertyChanged("Directory");
            }
        }

        /// <summary>
        /// The movie the narration goes into: the one set, else the one of the movie editor this
        /// model belongs to.
        /// </summary>
        public ISequence Sequence
        {
            get { return _sequence ?? GetEditorSequence(); }
            set { _sequence = value; }
        }

        private ISequence GetEditorSequence()
        {
            IMovieEditorModel editor = ParentModel as IMovieEditorModel;
            return editor != null ? editor.Sequence : null;
        }

        /// <summary>
        /// Where in the movie the next recording goes; NaN (the default): where the movie
        /// editor's timeline scrubber stands when the recording starts.
        /// </summary>
        public double RecordingPosition
        {
            get { return _recordingPosition; }
            set { _recordingPosition = value; }
        }

        private double GetScrubberTime()
        {
            IMovieEditorModel editor = ParentModel as IMovieEditorModel;
            return editor != null && editor.TimelineModel != null ? editor.TimelineModel.ScrubberTime : 0.0;
        }

        /// <summary>
        /// Names the next recording "Voice-over N" with the first N whose file doesn't exist yet.
        /// </summary>
        public void SetDefaultFileName()
        {
            string baseName = StringTranslator.GetString("MECNS.VoiceOver.DefaultFileName");
            if (baseName == "MECNS.VoiceOver.DefaultFileName")
                baseName = "Voice-over";
            int n = 1;
            while (File.Exists(GetPath(baseName + " " + n)))
                n++;
            FileName = baseName + " " + n;
        }

        private string GetPath(string fileName)
        {
            return Path.Combine(Directory, fileName + ".wav");
        }

        /// <summary>
        /// Starts recording into the file (or goes on after a pause). Recording needs the audio
        /// input of the engine, a movie to insert into and a file name that is free.
        /// </summary>
        public void StartRecording()
        {
            if (State == VoiceOverState.Recording)
                throw new VoiceOverException("A voice-over is being recorded already.");

            if (State == VoiceOverState.Paused)
            {
                CheckResult(_recorder.StartRecord(), "StartRecord");
                State = VoiceOverState.Recording;
                return;
            }

            if (Sequence == null)
                throw new VoiceOverException("There is no movie to record a voice-over for.");
            IVoiceOverRecorder recorder = PublicInterface.Get<IVoiceOverRecorder>();
            if (recorder == null)
                throw new VoiceOverException("There is no audio input to record from.");
            if (string.IsNullOrEmpty(FileName))
                SetDefaultFileName();
            string path = GetPath(FileName);
            if (File.Exists(path))
                throw new VoiceOverException("The file " + path + " exists already.");

            System.IO.Directory.CreateDirectory(Directory);
            CheckResult(recorder.Init(path, Channels, BitDepth, SampleRate), "Init");
            int result = recorder.StartRecord();
            if (result != 0)
            {
                recorder.Uninit();
                CheckResult(result, "StartRecord");
            }

            _recorder = recorder;
            _recordingPath = path;
            _recordingStart = double.IsNaN(RecordingPosition) ? GetScrubberTime() : RecordingPosition;
            State = VoiceOverState.Recording;
        }

        public void PauseRecording()
        {
            if (State != VoiceOverState.Recording)
                throw new VoiceOverException("No voice-over is being recorded.");
            CheckResult(_recorder.PauseRecord(), "PauseRecord");
            State = VoiceOverState.Paused;
        }

        /// <summary>
        /// Ends the recording, adds the file to the library and inserts it as narration where the
        /// recording started. The model is idle again even when the insert fails.
        /// </summary>
        public void StopRecording()
        {
            if (State == VoiceOverState.Idle)
                throw new VoiceOverException("No voice-over is being recorded.");

            IVoiceOverRecorder recorder = _recorder;
            _recorder = null;
            State = VoiceOverState.Idle;
            int result = recorder.StopRecord();
            recorder.Uninit();
            CheckResult(result, "StopRecord");

            InsertNarration(_recordingPath, _recordingStart);
            FileName = null;
        }

        /// <summary>
        /// The recording goes onto the movie's narrator track (a new one, named after the file,
        /// when the movie has none yet), over what lies there.
        /// </summary>
        private void InsertNarration(string path, double position)
        {
            IAssetDbImport import = PublicInterface.Get<IAssetDbImport>();
            DbFileRecord record = null;
            if (import == null || !import.ImportFile(path, false, ref record) || record == null)
                throw new VoiceOverException("The voice-over " + path + " could not be added to the library.");

            ISequence sequence = Sequence;
            ISequenceInsertNarrationCommand command = CreateCommand<ISequenceInsertNarrationCommand>();
            if (sequence == null || command == null)
                throw new VoiceOverException("The voice-over could not be inserted into the movie.");

            command.SetSequence(sequence.ObjectId);
            command.SetEditMode(SequenceEditMode.Overwrite);
            command.Position = new MTime(position);
            command.InsertNewTrack = !HasNarratorTrack(sequence);
            command.NewTrackName = Path.GetFileNameWithoutExtension(path);
            command.AddInsertInfo(new RecordInsertInfo(record.Guid));
            if (!ExecuteCommand(command, false, false))
                throw new VoiceOverException("The voice-over could not be inserted into the movie.");
        }

        private static bool HasNarratorTrack(ISequence sequence)
        {
            for (uint t = 0; t < sequence.GetTrackCount(); t++)
            {
                if (sequence.IsTrackNarrator(t))
                    return true;
            }
            return false;
        }

        private static void CheckResult(int result, string step)
        {
            if (result != 0)
                throw new VoiceOverException("The audio input failed at " + step + " (" + result + ").");
        }
    }
}
