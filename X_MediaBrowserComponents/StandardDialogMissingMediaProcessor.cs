/*
 * Walks a set of database objects and, for each object whose record the relink model holds, asks
 * the user through a file-open dialog where the missing media now lives. It then passes the chosen
 * path to the relink model. One dialog instance is created in the constructor and reused, with its
 * title, folder and file name reset on each prompt. A failed relink prompts again for the same
 * object under an error title. Cancel stops the whole run, and any other result moves on to the
 * next object. Every exit returns the relink model's RelinkedMediaObjects.
 */
using System;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.EditorComponents.MediaBrowser.Properties;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using System.Collections.Generic;
using System.IO;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class StandardDialogMissingMediaProcessor : IMissingMediaProcessor
    {
        private readonly RelinkMissingMediaModel _relinkModel;
        private CustOpenFileDialog _dialog;

        public StandardDialogMissingMediaProcessor(RelinkMissingMediaModel relinkModel)
        {
            _relinkModel = relinkModel;
            InitDialog();
        }

        private void InitDialog()
        {
            _dialog = new CustOpenFileDialog { ShowHelp = true, CanResize = true, HelpButtonText = StringTranslator.GetString("MissingMedia.RelinkWindowDialogCancelAllButton"), HelpProcess = true };
        }

        public IDictionary<DbRecord, string> Execute(IEnumerable<IDbObject> objects)
        {
            var attemptFailed = false;
            foreach (var objectToRelink in objects)
            {
                if (_relinkModel.Contains(objectToRelink.Record))
                {
                    do
                    {
                        var errorMessagePrefix = attemptFailed ? StringTranslator.GetString("MissingMedia.RelinkWindowDialogErrorTitle") : StringTranslator.GetString("MissingMedia.RelinkWindowDialogTitle");
                        var missingPath = (objectToRelink.Record as DbFileRecord).FullPath;
                        _dialog.InitialDirectory = Path.GetDirectoryName(missingPath);
                        // Only the first character is upper-cased, so c:\media\a.mov appears as
                        // C:\media\a.mov after the prefix.
                        _dialog.Title = string.Format("{0}: {1}", errorMessagePrefix, missingPath.Substring(0, 1).ToUpper() + missingPath.Substring(1));
                        _dialog.FileName = Path.GetFileName(missingPath);
                        var dialogResult = _dialog.ShowDialog(Application.Current.MainWindow);
                        if (dialogResult == CDialogResult.Cancel)
                        {
                            return _relinkModel.RelinkedMediaObjects;
                        }
                        if (dialogResult == CDialogResult.OK)
                        {
                            var newPath = _dialog.FileName;
                            attemptFailed = !_relinkModel.RelinkMedia(objectToRelink.Record, newPath);
                        }
                        else
                        {
                            // A result other than OK or Cancel clears the failure flag, so the
                            // next object opens with the normal title.
                            attemptFailed = false;
                            break;
                        }
                    } while (attemptFailed);
                }
            }
            return _relinkModel.RelinkedMediaObjects;
        }
    }
}
