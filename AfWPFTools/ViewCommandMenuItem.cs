/*
 * Menu item driven by a command name: setting ViewCommandName gives it a new RemoteModelCommand
 * for that name. When the item loads or its visibility changes, it re-reads IsEnabled from the
 * command's CanExecute. It also fills InputGestureText from the ContextGesture registered for the
 * name in the context that CommandRegistry.RippleContextUp returns for this item. Visibility
 * changes also apply the optional disable or collapse rules for an item with no children.
 */
using System;
using System.Windows.Controls;
using System.Windows;

#nullable enable

namespace Braveren.AppFramework.WPF {
    public class ViewCommandMenuItem : MenuItem {

        private string _ViewCommandName = "";

        public ViewCommandMenuItem() : base() {
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Runs before the CanExecute check, so when a command is set, CanExecute overrides
            // what DisableWhenEmpty decided for IsEnabled.
            CheckEmpty();

            if (Command != null) {
                IsEnabled = Command.CanExecute(CommandParameter);
            }

            SetInputGestureString();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            if (Command != null) {
                IsEnabled = Command.CanExecute(CommandParameter);
            }

            SetInputGestureString();
        }

        private void CheckEmpty() {
            if (DisableWhenEmpty) {
                IsEnabled = Items.Count > 0;
            }

            if (CollapseWhenEmpty) {
                Visibility = (Items.Count == 0) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void SetInputGestureString() {
            // Returns until the item is loaded. An empty context, or no registered gesture, leaves
            // the current text unchanged.
            if (!IsLoaded || Command == null) {
                return;
            }

            string context = CommandRegistry.RippleContextUp(this);
            if (context == "") {
                return;
            }

            ContextGesture? cg = CommandRegistry.GetContextGesture(ViewCommandName, context);

            if (cg != null) {
                InputGestureText = (string)cgc.Convert(cg, typeof(string), null, null!);
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public string ViewCommandName {
            get {
                return _ViewCommandName;
            }
            set {
                // Each new name replaces Command with a fresh RemoteModelCommand; an empty name
                // leaves Command null.
                if (value != _ViewCommandName) {
                    _ViewCommandName = value;
                    Command = null;
                    if (!String.IsNullOrEmpty(_ViewCommandName)) {
                        RemoteModelCommand rmc = new RemoteModelCommand();
                        rmc.RemoteCommandName = _ViewCommandName;
                        Command = rmc;
                    }
                }
            }
        }

        public bool DisableWhenEmpty {
            get;
            set;
        } = false;

        public bool CollapseWhenEmpty {
            get;
            set;
        } = false;

        /// <summary>
        /// One converter shared by every item.
        /// </summary>
        private static ContextGestureConverter cgc = new ContextGestureConverter();
    }
}
