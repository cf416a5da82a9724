/*
 * Burns paths to a disc through an engine writer. Initialize gets the device access from the
 * export module manager, enumerates once and selects the first writer. Burn fills in missing paths
 * through PathRequest, subscribes to the writer's Update and ExportEnded events and starts one of
 * three writes by BurnImageType. Update sets Permille; ExportEnded or a failed start removes the
 * handlers and clears the burning flag. Initialize must run before Burn or Shutdown, which
 * disposes the device access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Export;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.BurnImage
{
    /// <summary>
    /// Burns what an export made (or files the user chose) to a disc: an ISO file as an image, a
    /// VIDEO_TS folder as a disc's files, other files as data. The writers are the engine's; the
    /// writer reports the progress and the end.
    /// </summary>
    public class BurnImageModel : Model
    {
        /// <summary>
        /// Holds a copy of the constructor's list; PathRequest can append to it later.
        /// </summary>
        private readonly List<string> _paths = new List<string>();
        private IExportDeviceAccess _deviceAccess;
        private IExportDeviceWriter _writer;
        private string _discName = "Disc";
        /// <summary>
        /// Progress in thousandths, changed only by the writer's Update event.
        /// </summary>
        private uint _permille;
        /// <summary>
        /// Set while a write runs, so a second Burn returns false until ExportEnded.
        /// </summary>
        private bool _isBurning;

        /// <summary>
        /// Asks for the paths to burn when none were given.
        /// </summary>
        public event EventHandler<PathRequestEventArgs> PathRequest;

        public BurnImageModel(IList<string> paths, BurnImageType burnImageType)
        {
            _paths.AddRange(paths);
            BurnImageType = burnImageType;
        }

        public string Description
        {
            get { return "Burn image model"; }
        }

        public BurnImageType BurnImageType { get; private set; }

        public IList<string> Paths
        {
            get { return _paths; }
        }

        public IList<IExportDeviceWriter> Writers { get; private set; }

        public IExportDeviceWriter SelectedWriter
        {
            get { return _writer; }
            set { _writer = value; OnPropertyChanged("SelectedWriter"); }
        }

        public string DiscName
        {
            get { return _discName; }
            set { _discName = value; OnPropertyChanged("DiscName"); }
        }

        public uint Permille
        {
            get { return _permille; }
        }

        public override void Initialize(MVCInfo info)
        {
            IExportModuleManager moduleManager = PublicInterface.Get<IExportModuleManager>();
            if (moduleManager == null)
            {
                throw new InvalidOperationException("Can't get export module manager");
            }
            _deviceAccess = moduleManager.GetDeviceAccess();
            _deviceAccess.Enumerate();
            // A snapshot taken once; writers that appear later are not listed.
            Writers = _deviceAccess.DeviceWriters.ToList();
            // Null when no writer was found, which makes every Burn return false.
            _writer = Writers.FirstOrDefault();
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            // Needs Initialize to have set _deviceAccess.
            _deviceAccess.Dispose();
            return base.Shutdown();
        }

        /// <summary>
        /// False when there is no writer, nothing to burn, or the writer refused.
        /// </summary>
        public bool Burn()
        {
            // Paths are requested only when none were given and someone listens; the answer is
            // appended.
            if (_paths.Count == 0 && PathRequest != null)
            {
                PathRequestEventArgs args = new PathRequestEventArgs(BurnImageType);
                PathRequest(this, args);
                _paths.AddRange(args.PathsReturn);
            }
            if (_writer == null || _paths.Count == 0 || _isBurning)
            {
                return false;
            }
            // Subscribed before the write starts so that early progress is not missed;
            // SetBurning(false) removes them again if the start fails.
            _writer.Update += OnWriterUpdate;
            _writer.ExportEnded += OnWriterExportEnded;
            bool started;
            switch (BurnImageType)
            {
                case BurnImageType.Iso:
                    // Image and folder writes use only the first path; any other type passes the
                    // whole list.
                    started = _writer.WriteImage(_paths[0], true);
                    break;
                case BurnImageType.VideoTs:
                    started = _writer.WriteFolder(_paths[0], _discName, true);
                    break;
                default:
                    started = _writer.WriteData(_paths, _discName, true);
                    break;
            }
            // A write that did not start leaves _isBurning false, so Burn can be called again.
            SetBurning(started);
            return started;
        }

        private void OnWriterUpdate(object sender, UpdateEventArgs e)
        {
            // An update carrying uint.MaxValue leaves Permille and its notification unchanged.
            if (e.Permille != uint.MaxValue)
            {
                _permille = e.Permille;
                OnPropertyChanged("Permille");
            }
        }

        private void OnWriterExportEnded(object sender, ExportEndedEventArgs e)
        {
            SetBurning(false);
        }

        /// <summary>
        /// True keeps the event handlers attached; false detaches them from the current _writer.
        /// </summary>
        private void SetBurning(bool burning)
        {
            if (!burning)
            {
                _writer.Update -= OnWriterUpdate;
                _writer.ExportEnded -= OnWriterExportEnded;
            }
            _isBurning = burning;
        }
    }
}
