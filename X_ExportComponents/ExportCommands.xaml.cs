/*
 * Resource-dictionary code-behind that forwards the upload menu's opened event to the static
 * ExportPlugin handler.
 */
using System;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Export
{
    public partial class ExportCommands : ResourceDictionary
    {
        public void UploadMainMenuOpened(object sender, EventArgs e)
        {
            ExportPlugin.UploadMainMenuOpened(sender, e);
        }

    }
}
