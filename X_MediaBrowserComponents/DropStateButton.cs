/*
 * A state button that accepts dragged lists of database objects and opens its bound library bar
 * tool with them. The DataContext is expected to be an ILibraryBarTool. A DropManager created in
 * the constructor raises CanDrop to pick the drag effect and Dropped to hand the objects to the
 * enclosing BarToolButtonBox. A static list, added to on Loaded and removed from on Unloaded, lets
 * RadioActivate and ResetButtons set State and IsEnabled on every registered button at once.
 * Setting IsFocusRequired to true gives the button keyboard focus, and pressing Tab clears the
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class DropStateButton : StateButton
    {
        public DropStateButton()
        {
            // The manager keeps the drop feedback style, which OnDropFeedBackStyleChanged forwards
            // to it.
            _dropManager = new DropManager(this);
            _dropManager.CanDrop += OnCanDrop;
            _dropManager.Dropped += OnDropped;

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registration follows the visual-tree lifetime, so the static methods only reach
            // buttons currently loaded.
            _allButtons.Add(this);
        }

        public void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _allButtons.Remove(this);
        }

        /// <summary>
        /// Exclusive activation: the button whose DataContext is this very tool object gets State 1
        /// and stays enabled, and every other registered button gets State 0 and is disabled.
        /// </summary>
        public static void RadioActivate(ILibraryBarTool tool)
        {
            foreach (DropStateButton button in _allButtons)
            {
                if (button.DataContext == tool)
                {
                    button.State = 1;
                    button.IsEnabled = true;
                }
                else
                {
                    button.State = 0;
                    button.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Undoes RadioActivate by clearing every button's state and re-enabling all of them.
        /// </summary>
        public static void ResetButtons()
        {
            foreach (DropStateButton button in _allButtons)
            {
                button.State = 0;
                button.IsEnabled = true;
            }
        }

        void OnCanDrop(object sender, DropEventArgs e)
        {
            // Only DbObjectList payloads are considered; any other data falls through to Effects
            // None at the end.
            if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList))
            {
                IList<IDbObject> dbObjects = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;

                // An empty or unreadable list returns without assigning Effects.
                if (dbObjects == null || dbObjects.Count == 0)
                {
                    return;
                }

                // If any dragged object is flagged Offline, the relink notification may be shown
                // and the drop is refused.
                if (dbObjects.FirstOrDefault(obj => (obj.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0) != null)
                {
                    IMissingMediaModel missingDataModel = PublicInterface.Get<IMissingMediaModel>();
                    if (missingDataModel != null && missingDataModel.ShowRelinkNotification())
                    {
                        missingDataModel.RelinkMedia(dbObjects);
                    }
                    e.DragEventArgs.Effects = DragDropEffects.None;
                    return;
                }

                // The tool is asked with false here; OnDropped asks again with true before
                // opening.
                if ((DataContext as ILibraryBarTool).OnCanOpen(dbObjects, false))
                {
                    e.DragEventArgs.Effects = DragDropEffects.Copy;
                    return;
                }
          
                // The tool declined these objects, so the Scroll effect is reported instead of
                // Copy.
                e.DragEventArgs.Effects = DragDropEffects.Scroll;
                return;
            }

            e.DragEventArgs.Effects = DragDropEffects.None;
        }

        void OnDropped(object sender, DropEventArgs e)
        {
            IList<IDbObject> dbObjects = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;

            // The list is read again from the drag data, and nothing is opened unless the tool
            // accepts it.
            if (!(DataContext as ILibraryBarTool).OnCanOpen(dbObjects, true))
            {
                return;
            }

            // The button is expected to sit inside a BarToolButtonBox, which opens the tool with
            // the dropped objects.
            BarToolButtonBox buttonBox = VisualTree.FindParent<BarToolButtonBox>(this);

            buttonBox.OpenTool(DataContext as ILibraryBarTool, dbObjects);
        }

        public Style DropFeedBackStyle
        {
            get { return (Style)GetValue(DropFeedBackStyleProperty); }
            set { SetValue(DropFeedBackStyleProperty, value); }
        }

        public bool IsFocusRequired
        {
            get { return (bool)GetValue(IsFocusRequiredProperty); }
            set { SetValue(IsFocusRequiredProperty, value); }
        }

        private static void OnDropFeedBackStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropStateButton obj = (DropStateButton)d;
            // Keeps the DropManager in step with the bound style.
            obj._dropManager.DropFeedBackStyle = e.NewValue as Style;
        }

        public static readonly DependencyProperty DropFeedBackStyleProperty = DependencyProperty.Register("DropFeedBackStyle", typeof(Style), 
                typeof(DropStateButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDropFeedBackStyleChanged));

        private static void OnIsFocusRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            // Only a change to true acts. The callback runs only when the value changes, so the
            // flag must go back to false before another true can move focus again.
            if (value == false)
            {
                return;
            }

            DropStateButton button = (DropStateButton)d;

            // The element remembered by the focus scope is cleared before keyboard focus moves to
            // the button.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(button), null);
            Keyboard.Focus(button);
        }

        public static readonly DependencyProperty IsFocusRequiredProperty = DependencyProperty.Register("IsFocusRequired", typeof(bool), 
                typeof(DropStateButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsFocusRequiredChanged));

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Tab clears the focus request and is marked handled, so the key goes no further.
            if (e.Key == Key.Tab)
            {
                IsFocusRequired = false;
                e.Handled = true;
            }
        }

        private DropManager _dropManager;

        /// <summary>
        /// Shared by all instances and used by RadioActivate and ResetButtons.
        /// </summary>
        private static List<DropStateButton> _allButtons = new List<DropStateButton>();
    }
}
