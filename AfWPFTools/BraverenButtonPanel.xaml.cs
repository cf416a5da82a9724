/*
 * Implements a split button: the main area shows a live copy of the selected button from Buttons,
 * and a drop-down popup lists all of them. Choosing a button in the popup closes it, records the
 * index, and rebuilds the copy by serializing the original to XAML and loading it back, then links
 * its command, IsEnabled and State to the original. Clicking the copy raises the click on the
 * original, so both paths end in ButtonClicked and the Click event. Buttons assigned before the
 * control is loaded are added from the Loaded handler, because UpdateButtons does nothing until
 * IsLoaded is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public partial class BraverenButtonPanel : UserControl
    {
        public List<Button> _Buttons;
        public int _SelectedButtonIndex;

        public BraverenButtonPanel()
        {
            _Buttons = new List<Button>();

            InitializeComponent();
        }

        /// <summary>
        /// Assigning each property to itself reruns its setter now that the control is loaded. The
        /// buttons are added to the popup, the selected one is copied into the main area, and the
        /// style reaches bnDrop even if it was set through the dependency property, which skips the
        /// CLR setter.
        /// </summary>
        private void ButtonPanelLoaded(object sender, RoutedEventArgs e)
        {
            UpdateButtons();
            SelectedButtonIndex = SelectedButtonIndex;
            DropButtonStyle = DropButtonStyle;
        }

        /// <summary>
        /// While DropOpened holds mouse capture, presses anywhere arrive here. A press outside the
        /// panel's own rectangle closes the popup and is consumed.
        /// </summary>
        private void MouseOutsideClicked(object sender, MouseButtonEventArgs e)
        {
            Rect rectBounds = new Rect(new System.Windows.Size(ActualWidth, ActualHeight));
            Point pntClick = e.GetPosition(this);
            if (!rectBounds.Contains(pntClick))
            {
                pDrop.IsOpen = false;
                e.Handled = true;
            }
        }

        public List<Button> Buttons
        {
            get { return _Buttons; }

            set
            {
                // Assigning the same list reference does nothing; a new list replaces the old
                // buttons and selects index 0.
                if (value != _Buttons)
                {
                    ClearButtons();
                    _Buttons = value;
                    UpdateButtons();
                    SelectedButtonIndex = 0;
                }
            }
        }

        public int SelectedButtonIndex
        {
            get { return _SelectedButtonIndex; }

            set
            {
                // Stores the requested value unclamped but copies the button at the clamped index.
                // Example: 5 with three buttons copies button 2, while the getter keeps returning
                // 5. With no buttons, only the value is stored and SelectionChanged is not raised;
                // otherwise the event is raised on every set, even for an unchanged index.
                _SelectedButtonIndex = value;

                if (_Buttons == null || _Buttons.Count == 0)
                    return;

                value = Math.Min(value, _Buttons.Count-1);
                value = Math.Max(value, 0);

                CopyButton(_Buttons[value]);

                if (SelectionChanged != null)
                    SelectionChanged(this, new RoutedEventArgs());
            }
        }

        public event RoutedEventHandler SelectionChanged;

        public static readonly DependencyProperty DropButtonStyleProperty =
            DependencyProperty.Register("DropButtonStyle", typeof(Style), typeof(BraverenButtonPanel),
            new PropertyMetadata(null));


        public Style DropButtonStyle
        {
            get { return (Style)GetValue(DropButtonStyleProperty); }
            
            set 
            {
                SetValue(DropButtonStyleProperty, value);

                // bnDrop is still null before InitializeComponent has run.
                if (bnDrop != null && value != null)
                    bnDrop.Style = value;
            }
        }

        private void DropClicked(object sender, RoutedEventArgs e)
        {
            pDrop.IsOpen = !pDrop.IsOpen;
        }

        private void DropOpened(object sender, EventArgs e)
        {
            // SubTree capture keeps input flowing to elements inside the panel while routing
            // presses elsewhere to it, which MouseOutsideClicked relies on.
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void DropClosed(object sender, EventArgs e)
        {
            Mouse.Capture(null);
        }

        private void UpdateButtons()
        {
            if(!IsLoaded || _Buttons == null)
                return;

            foreach (Button button in _Buttons)
            {
                // Only buttons without a parent are added, so repeated calls skip buttons already
                // in the popup or hosted elsewhere.
                if (button.Parent == null)
                {
                    spDrop.Children.Add(button);
                    button.Click += new RoutedEventHandler(ButtonClicked);
                }
            }
        }

        private void ClearButtons()
        {
            if (!IsLoaded || _Buttons == null)
                return;

            foreach (Button button in _Buttons)
            {
                // A new delegate for the same method and target matches the one that was added, so
                // this removes the handler.
                button.Click -= new RoutedEventHandler(ButtonClicked);
                spDrop.Children.Remove(button);
            }
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Closing the popup and changing the selection happen only when Source equals
            // OriginalSource. Click is forwarded to subscribers either way, with the panel as
            // sender.
            if (e.Source == e.OriginalSource)
            {
                pDrop.IsOpen = false;
                SelectedButtonIndex = _Buttons.IndexOf(sender as Button);
            }

            if (Click != null)
                Click(this, e);
        }

        public event RoutedEventHandler Click;

        private void CopyButton(Button bnMaster)
        {
            try
            {
                // Round-tripping through XamlWriter and XamlReader gives a new, unparented button.
                // Its command and its IsEnabled and State links are set explicitly below.
                string stButtonXaml = System.Windows.Markup.XamlWriter.Save(bnMaster);
                System.IO.StringReader stringReader = new System.IO.StringReader(stButtonXaml);
                System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader);
                Button bnCopy = (Button)System.Windows.Markup.XamlReader.Load(xmlReader);

                if (bnCopy != null)
                {
                    // Slot 0 of spMain holds the displayed copy and is replaced on each selection.
                    spMain.Children.RemoveAt(0);
                    spMain.Children.Insert(0, bnCopy);
                    
                    bnCopy.Click += new RoutedEventHandler(CopyClicked);
                    bnCopy.Command = bnMaster.Command;
                    bnCopy.CommandParameter = bnMaster.CommandParameter;
                    bnCopy.VerticalAlignment = VerticalAlignment.Center;
                    bnCopy.Margin = new Thickness(0);
                    
                    Binding isEnabled = new Binding("IsEnabled");
                    isEnabled.Source = bnMaster;
                    isEnabled.Mode = BindingMode.OneWay;
                    // The one-way binding makes the copy follow the original's enabled state.
                    bnCopy.SetBinding(Button.IsEnabledProperty, isEnabled);

                    if (bnCopy is StateButton)
                    {
                        Binding state = new Binding("State");
                        state.Source = bnMaster;
                        state.Mode = BindingMode.OneWay;
                        bnCopy.SetBinding(StateButton.StateProperty, state);
                    }
                }
            }
            catch (Exception) {}
        }

        private void CopyClicked(object sender, RoutedEventArgs e)
        {
            // The original button is raised so its own handlers and ButtonClicked run as if it had
            // been clicked. SelectedButtonIndex is the stored, unclamped value, so it is clamped as
            // the setter does.
            int index = Math.Max(Math.Min(SelectedButtonIndex, _Buttons.Count - 1), 0);
            _Buttons[index].RaiseEvent(e);
        }
    }
}
