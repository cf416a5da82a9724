/*
 * Runs a modal dialog for remapping the keyboard gestures of registered view commands. A key press
 * in the new-gesture box captures the key and the Alt, Ctrl and Shift state into a pending
 * gesture, shows it as text, and lists every registered command that already uses the same key and
 * modifiers. Assign writes the pending gesture into the selected command, replacing its gesture
 * for the chosen context or adding a new one. Remove deletes the gesture selected in the gesture
 * combo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    // Command defined with just a key is assigned to modifier-less gesture
    // you cannot remove modifier-less gesture for a command. It can be redefined.

    internal partial class CommandDialog : Window
    {
        /// <summary>
        /// Pending gesture built by NewGestureKeyDown and consumed by AssignClicked, which replaces
        /// it with an empty ContextGesture afterwards; AssignClicked's Gesture null check guards
        /// against assigning before a key was captured.
        /// </summary>
        private ContextGesture _NewGesture;
        /// <summary>
        /// Bound to cbConflicts; rebuilt from scratch on every captured key.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> ConflictList;
        /// <summary>
        /// One converter instance reused to format gestures as display text.
        /// </summary>
        private ContextGestureConverter cgc;

        public CommandDialog()
        {
            cgc = new ContextGestureConverter();
            this.InitializeComponent();
            this.ConflictList = new System.Collections.ObjectModel.ObservableCollection<string>();
            // Set after InitializeComponent because cbConflicts is only assigned there.
            cbConflicts.DataContext = ConflictList;
        }

        /// <summary>
        /// When the gesture combo's items are rebound, for example after a different command is
        /// picked, the first gesture is selected so Remove has a target; an empty list leaves the
        /// selection as it was.
        /// </summary>
        private void cbGestures_TargetUpdated(object sender, DataTransferEventArgs e)
        {

            ComboBox cb = e.TargetObject as ComboBox;

            if (cb == null)
                return;

            ContextGestureList cgl = cb.ItemsSource as ContextGestureList;
            if (cgl == null)
                return;

            if (cgl.Count > 0)
                cb.SelectedIndex = 0;


        }

        private void RemoveClicked(object sender, EventArgs e)
        {
            ViewCommand vc = lbCommands.SelectedItem as ViewCommand;
            ContextGesture cg = cbGestures.SelectedItem as ContextGesture;
            if (vc != null && cg != null)
            {
                // After removal the first remaining gesture is selected; if none remain, nothing
                // is selected.
                if (vc.ContextGestures.Contains(cg))
                {
                    vc.ContextGestures.Remove(cg);
                    if (vc.ContextGestures.Count > 0)
                        cbGestures.SelectedItem = vc.ContextGestures[0];
                }
            }
        }

        private void NewGestureKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marked handled so the keystroke neither types into the box nor fires other bindings;
            // auto-repeats are dropped so holding a key does not rebuild the gesture.
            e.Handled = true;
            if (e.IsRepeat)
                return;
            System.Windows.Input.ModifierKeys newmodifiers = System.Windows.Input.ModifierKeys.None;
            // Left and right variants both count, so either Alt key yields the Alt modifier.
            if (((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.LeftAlt) & System.Windows.Input.KeyStates.Down) > 0) || ((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.RightAlt) & System.Windows.Input.KeyStates.Down) > 0))
                newmodifiers |= System.Windows.Input.ModifierKeys.Alt;
            if (((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.LeftCtrl) & System.Windows.Input.KeyStates.Down) > 0) || ((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.RightCtrl) & System.Windows.Input.KeyStates.Down) > 0))
                newmodifiers |= System.Windows.Input.ModifierKeys.Control;
            if (((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.LeftShift) & System.Windows.Input.KeyStates.Down) > 0) || ((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.RightShift) & System.Windows.Input.KeyStates.Down) > 0))
                newmodifiers |= System.Windows.Input.ModifierKeys.Shift;

            Console.WriteLine(newmodifiers.ToString() + " " + e.Key.ToString() + " " + e.SystemKey.ToString() + " ");

            System.Windows.Input.Key newkey = System.Windows.Input.Key.None;

            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; for
            // example Alt+F arrives as Key=System, SystemKey=F, and F is used.
            if (e.Key == System.Windows.Input.Key.System)
            {
                newkey = e.SystemKey;
            }
            else
            {
                newkey = e.Key;
            }

            // A lone Alt or Ctrl press leaves the previous gesture and conflicts untouched; Shift
            // keys are not in this test.
            if ((newkey == System.Windows.Input.Key.LeftAlt) || (newkey == System.Windows.Input.Key.RightAlt) || (newkey == System.Windows.Input.Key.LeftCtrl) || (newkey == System.Windows.Input.Key.RightCtrl))
                return;

            tbNewGesture.Text = "";

            _NewGesture = new ContextGesture("", newkey, newmodifiers);

            tbNewGesture.Text = (String)cgc.Convert(_NewGesture, typeof(String), null, null);

            MakeConflictList(_NewGesture);

            if (ConflictList.Count > 0)
                cbConflicts.SelectedItem = ConflictList[0];

        }

        /// <summary>
        /// The context comes from cbContexts. The first existing gesture with that context is
        /// updated in place; if none matches, the pending gesture object itself is added to the
        /// command.
        /// </summary>
        private void AssignClicked(object sender, EventArgs e)
        {
            if (_NewGesture == null || _NewGesture.Gesture == null)
                return;
            ViewCommand vc = lbCommands.SelectedItem as ViewCommand;
            if (vc == null)
                return;
            _NewGesture.Context = (string)cbContexts.SelectedItem;
            bool found = false;
            foreach (ContextGesture g in vc.ContextGestures)
            {
                if (g.Context == _NewGesture.Context)
                {
                    g.Key = _NewGesture.Key;
                    g.Modifiers = _NewGesture.Modifiers;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                vc.ContextGestures.Add(_NewGesture);
            }
            // Moving the selection to -1 and back forces a real selection change, so views bound
            // to the selected gesture re-read its new key and modifiers.
            int c = cbGestures.SelectedIndex;
            cbGestures.SelectedIndex = -1;
            cbGestures.SelectedIndex = c;
            _NewGesture = new ContextGesture();
            tbNewGesture.Text = "";
        }

        /// <summary>
        /// Matches on key and modifiers only, across all registered commands and all contexts, so a
        /// gesture used in another context is still listed with that context in parentheses.
        /// </summary>
        private void MakeConflictList(ContextGesture cgCheck)
        {
            ConflictList.Clear();
            if (cgCheck == null)
                return;
            if (cgCheck.Gesture == null)
                return;
            foreach (ViewCommand vc in CommandRegistry.RegisteredCommands)
            {
                foreach (ContextGesture cg in vc.ContextGestures)
                {
                    if ((cgCheck.Key == cg.Key))
                    {
                        if (cgCheck.Modifiers == cg.Modifiers)
                        {
                            String s = vc.Name + " (" + (string)cgc.Convert(_NewGesture, typeof(String), null, null) + " (" + cg.Context + "))";

                            ConflictList.Add(s);
                        }
                    }
                }
            }
        }

    }
}
