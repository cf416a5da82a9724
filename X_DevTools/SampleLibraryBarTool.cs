/*
 * A library bar tool for testing. It fills its container with a list box showing its label and the
 * display names of the given database objects. When created with hasActions set, it offers three
 * actions: the first two show their label in a message box, and the third toggles whether the
 * second is enabled.
 */
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using System.Windows.Controls;
using System;
using System.Windows;
namespace Braveren.NGStudio.DevTools
{
    // Used to test.
    public class SampleLibraryBarTool: ILibraryBarTool
    {
        private bool _hasActions;
        private string _label;
        private double _height;

        public event EventHandler NeedClose;

        public string Label { get { return _label; } }
        public string Description { get { return null; } }
        public double Height { get { return _height; } }
        /// <summary>
        /// Gives null rather than an empty sequence when hasActions is false.
        /// </summary>
        public IEnumerable<LibraryToolAction> ToolActions { get { return _hasActions ? _actions : null; } }
        LibraryToolAction[] _actions = new LibraryToolAction[3];

        public SampleLibraryBarTool(string label, bool hasActions)
        {
            _label = label;
            _hasActions = hasActions;
            _actions[0] = new LibraryToolAction("action 1", 0);
            _actions[1] = new LibraryToolAction("action 2", 1);
            // Each action's id equals its index in _actions, and OnAction relies on this to find
            // the label.
            _actions[2] = new LibraryToolAction("toggle action 2 enabled", 2);
            _height = 100;
        }

        /// <summary>
        /// Accepts any selection, including a null or empty one, and never shows a message.
        /// </summary>
        public bool OnCanOpen(IList<IDbObject> dbObjects, bool showMessageIfUnable)
        {
            return true;
        }

        public void OnOpening(Border container, IList<IDbObject> dbObjects)
        {
            var contents = new ListBox();
            contents.Items.Add("This tool is named: " + _label);
            if(dbObjects != null)
            {
                foreach(var item in dbObjects)
                {
                    contents.Items.Add(item.Record.DisplayName);
                }
            }
            container.Child = contents;
        }

        public void OnActivatingEditor(IEditorModel editor)
        {
        }

        public void OnClose()
        {
        }

        public void OnAction(int actionId)
        {
            if (actionId == 2)
            {
                _actions[1].IsEnabled = !_actions[1].IsEnabled;
            }
            else
            {
                // An id outside 0 to 2 throws IndexOutOfRangeException here.
                MessageBox.Show(_actions[actionId].Label);
            }
        }
    }
}
