/*
 * Carries one progress update, a value and its text, from the editor model to the progress window;
 * both are set once in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using X = Braveren.NGStudio.EditorComponents.WatchFolderEditor;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    public class WatchFolderEditorProgressEventArgs : EventArgs
    {
        public WatchFolderEditorProgressEventArgs(double progress, string progressText)
        {
            Progress = progress;
            ProgressText = progressText;
        }

        public double Progress { get; private set; }

        public string ProgressText { get; private set; }
    }
}
