/*
 * Reflects scene detection for imported asset records as background jobs. Each DetectingScenes
 * event opens an indeterminate job labelled with the record's display name, and the matching
 * SceneDetectionFinished event ends that job with a completed text. The dictionary links each
 * record id to its job id between the two events. Shutdown must be called to remove the event
 * subscription.
 */
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetWatcherService;

namespace Braveren.NGStudio.Desktop
{
    public class ImportStatusDisplay
    {
        public ImportStatusDisplay(IBackgroundJobDisplay bgDisplay, IAssetDbImport dbImport)
        {
            _bgDisplay = bgDisplay;
            _dbImport = dbImport;
            _dbImport.ImportStatusChanged += OnImportStatusChanged;
        }

        public void Shutdown()
        {
            _dbImport.ImportStatusChanged -= OnImportStatusChanged;
        }

        private void OnImportStatusChanged(object sender, ImportFileStatusEventArgs e)
        {
            if (e.Stage == ImportFileStage.DetectingScenes)
            {
                var displayText = AppFramework.WPF.StringTranslator.GetString("Desktop.Background.SceneDetection");
                int backgroundJobId = _bgDisplay.StartBackgroundJob(displayText, "bgscenedetect", BackgroundJobOptions.Indeterminate);
                // Add throws if the same record id starts detection again before finishing, and
                // the finish branch's indexer throws if no start was seen for that id.
                _displayJobIds.Add(e.Record.Id, backgroundJobId);
                _bgDisplay.SetProgressText(backgroundJobId, e.Record.DisplayName);
            }
            else if (e.Stage == ImportFileStage.SceneDetectionFinished)
            {
                var displayText = AppFramework.WPF.StringTranslator.GetString("Desktop.Background.Completed");
                _bgDisplay.EndBackgroundJob(_displayJobIds[e.Record.Id], displayText);
                _displayJobIds.Remove(e.Record.Id);
            }
        }

        private IBackgroundJobDisplay _bgDisplay;
        private IAssetDbImport _dbImport;
        private Dictionary<uint, int> _displayJobIds = new Dictionary<uint, int>();
    }
}
