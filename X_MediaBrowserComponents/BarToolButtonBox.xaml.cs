/*
 * A list box of library bar tool buttons; ToolPanel must be set before any tool opens. A click
 * opens the button's tool in that panel. If the tool has actions, they are copied into ToolActions
 * for the action buttons; if not, the tool's button is marked active through DropStateButton. For
 * each opened tool it subscribes to the panel's open and close events. Opening shows the action
 * list when actions exist; closing hides it, unsubscribes, clears the actions and resets the
 * button states. Action buttons, by click or Return, send their action id to the panel's current
 * tool.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public partial class BarToolButtonBox : ListBox
    {
        /// <summary>
        /// Backs IsShowingActions, the name it is registered under, with a default of false.
        /// </summary>
        public static readonly DependencyProperty IsToolActiveProperty =
            DependencyProperty.Register("IsShowingActions", typeof(bool), typeof(BarToolButtonBox),
                new UIPropertyMetadata(false));

        BarToolPanel _toolPanel;

        public BarToolPanel ToolPanel
        {
            set { _toolPanel = value; }
        }

        public BarToolButtonBox()
        {
            InitializeComponent();
        }

        public bool IsShowingActions
        {
            get { return (bool)GetValue(IsToolActiveProperty); }
            set { SetValue(IsToolActiveProperty, value); }
        }

        /// <summary>
        /// Filled from the open tool's actions and emptied on close; being observable, bound item
        /// lists update as actions are added or cleared.
        /// </summary>
        ObservableCollection<LibraryToolAction> _actions = new ObservableCollection<LibraryToolAction>();

        public ObservableCollection<LibraryToolAction> ToolActions
        {
            get { return _actions; }
        }


        void OnBarToolButtonClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button's data context is the tool it stands for; a click passes no database
            // objects.
            ILibraryBarTool tool = btn.DataContext as ILibraryBarTool;
            OpenTool(tool, null);
        }

        public void OpenTool(ILibraryBarTool tool, IList<IDbObject> dbObjects)
        {
            if (_toolPanel.IsToolOpen)
            {
                // Avoid crashes when clicking in tool buttons too quickly
                return;
            }

            _toolPanel.Open(tool, dbObjects);
            // A tool with actions shows them as buttons; a tool without actions instead becomes
            // the active radio-style button.
            if (tool.ToolActions != null)
            {
                foreach (var action in tool.ToolActions)
                {
                    _actions.Add(action);
                }
            }
            else
            {
                SetActiveTool(tool);
            }

            // Subscribed on each open and removed in OnToolClosed, so each open and close pair
            // leaves no handler attached.
            _toolPanel.ToolOpened += OnToolOpened;
            _toolPanel.ToolClosed += OnToolClosed;
        }

        void SetActiveTool(ILibraryBarTool tool)
        {
            DropStateButton.RadioActivate(tool);
        }

        void OnBarToolActionClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            OnAction(btn);
        }

        void OnBarToolActionKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Button btn = sender as Button;
                OnAction(btn);
            }
        }

        void OnAction(Button b)
        {
            // Every action button's data context must be a LibraryToolAction; its id goes to
            // whichever tool the panel has open.
            var action = (LibraryToolAction)b.DataContext;
            _toolPanel.CurrentTool.OnAction(action.Id);
        }

        void OnToolOpened(object sender, EventArgs e)
        {
            // IsShowingActions only changes for tools that supplied actions.
            if (_actions.Count > 0)
            {
                IsShowingActions = true;
            }
        }

        void OnToolClosed(object sender, EventArgs e)
        {
            if (_actions.Count > 0)
            {
                IsShowingActions = false;
            }

            // Unhooked here so the next OpenTool can subscribe afresh without handlers piling up.
            _toolPanel.ToolOpened -= OnToolOpened;
            _toolPanel.ToolClosed -= OnToolClosed;

            _actions.Clear();

            // reset the selection state of buttons
            DropStateButton.ResetButtons();
        }


    }

}
