using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Carries clipboard data between a command and its caller instead of the system clipboard.
    /// </summary>
    public class ClipboardEventArgs : EventArgs
    {
        public ClipboardEventArgs()
        {
        }

        public ClipboardEventArgs(IDataObject dataObject)
        {
            DataObject = dataObject;
        }

        public IDataObject DataObject { get; set; }
    }
}
