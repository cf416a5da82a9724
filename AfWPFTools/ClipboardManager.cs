using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Connects a control to Cut, Copy and Paste (Ctrl+X, Ctrl+C, Ctrl+V). One manager is active
    /// at a time: the one whose control was activated last, as chosen by its Activation. On
    /// activation the client sets CanCut, CanCopy and CanPaste; the commands then raise Cut, Copy
    /// or Paste on the active manager. Cut and Copy put the data object that the handler sets in
    /// the event arguments on the clipboard; Paste hands the clipboard's data object over.
    /// </summary>
    public class ClipboardManager
    {
        /// <summary>
        /// What makes a manager the active one.
        /// </summary>
        public enum Activation
        {
            /// <summary>The keyboard focus moves into the control.</summary>
            Focused,
            /// <summary>The control or one of its children gets the logical focus.</summary>
            LogicalFocus,
            /// <summary>The mouse enters the control.</summary>
            OnMouseEnter
        }

        private static ClipboardManager _activeManager;

        static ClipboardManager()
        {
            // The commands bubble from the focused element up to its window, so the active
            // manager is reached even when the keyboard focus is outside its control; a text box
            // on the way handles them itself first.
            RegisterClassCommand(ApplicationCommands.Cut);
            RegisterClassCommand(ApplicationCommands.Copy);
            RegisterClassCommand(ApplicationCommands.Paste);
        }

        private static void RegisterClassCommand(RoutedCommand command)
        {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(command, OnCommandExecuted, OnCommandCanExecute));
        }

        private static void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ClipboardManager manager = _activeManager;
            if (manager == null)
                return;
            if (e.Command == ApplicationCommands.Cut)
                e.CanExecute = manager.CanCut;
            else if (e.Command == ApplicationCommands.Copy)
                e.CanExecute = manager.CanCopy;
            else
                e.CanExecute = manager.CanPaste;
            e.Handled = true;
        }

        private static void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ClipboardManager manager = _activeManager;
            if (manager == null)
                return;
            if (e.Command == ApplicationCommands.Cut)
                manager.DoCut();
            else if (e.Command == ApplicationCommands.Copy)
                manager.DoCopy();
            else
                manager.DoPaste();
            e.Handled = true;
        }

        public ClipboardManager(UIElement owner, Activation activation)
        {
            switch (activation)
            {
                case Activation.Focused:
                    owner.IsKeyboardFocusWithinChanged += OnOwnerKeyboardFocusWithinChanged;
                    break;
                case Activation.LogicalFocus:
                    owner.GotFocus += OnOwnerGotFocus;
                    break;
                case Activation.OnMouseEnter:
                    owner.MouseEnter += OnOwnerMouseEnter;
                    break;
            }
        }

        public bool CanCut { get; set; }
        public bool CanCopy { get; set; }
        public bool CanPaste { get; set; }

        /// <summary>
        /// Raised when the manager becomes the active one, with the clipboard's data object (null
        /// when the clipboard cannot be read).
        /// </summary>
        public event ClipboardEventHandler Activated;
        public event ClipboardEventHandler Cut;
        public event ClipboardEventHandler Copy;
        public event ClipboardEventHandler Paste;

        /// <summary>
        /// Makes this manager the active one and raises Activated.
        /// </summary>
        public void Activate()
        {
            _activeManager = this;
            ClipboardEventHandler handler = Activated;
            if (handler != null)
                handler(this, new ClipboardEventArgs(ClipboardWrapper.GetDataObject()));
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnOwnerKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Activate();
        }

        private void OnOwnerGotFocus(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        private void OnOwnerMouseEnter(object sender, MouseEventArgs e)
        {
            Activate();
        }

        private void DoCut()
        {
            PutOnClipboard(Cut);
        }

        private void DoCopy()
        {
            PutOnClipboard(Copy);
        }

        private void PutOnClipboard(ClipboardEventHandler handler)
        {
            if (handler == null)
                return;
            ClipboardEventArgs args = new ClipboardEventArgs();
            handler(this, args);
            if (args.DataObject != null)
                ClipboardWrapper.SetDataObject(args.DataObject, true);
        }

        private void DoPaste()
        {
            ClipboardEventHandler handler = Paste;
            if (handler != null)
                handler(this, new ClipboardEventArgs(ClipboardWrapper.GetDataObject()));
        }
    }
}
