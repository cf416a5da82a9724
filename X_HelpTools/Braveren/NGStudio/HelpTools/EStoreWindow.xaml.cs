using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;

using mshtml;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EStoreTools;

using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.HelpTools
{
    public partial class EstoreWindow : Window, INotifyPropertyChanged
    {
        private ModelCommand _printCommand;
        private ModelCommand _exitCommand;
        private ModelCommand _backCommand;
        private ModelCommand _forwardCommand;
        private ModelCommand _navigateToCommand;
        private ModelCommand _toggleToolbarCommand;

        private bool _isPageLoading;
        private bool _isToolBarVisible = true;

        public bool IsPageLoading
        {
            get { return _isPageLoading; }
            set
            {
                _isPageLoading = value;
                OnPropertyChanged("IsPageLoading");
            }
        }
      
        public bool IsToolBarVisible 
        { 
            get { return _isToolBarVisible; } 
            set
            {
                if (_isToolBarVisible != value)
                {
                    _isToolBarVisible = value;
                    OnPropertyChanged("IsToolBarVisible");
                }
            }
        }

        /// <summary>
        /// The commands are plain properties without change notification, so they must exist before
        /// DataContext is set. Every binding in EStoreWindow.xaml resolves against this window.
        /// </summary>
        public EstoreWindow()
        {
            InitializeComponent();

            // Set before the window is shown, because the XAML centres the window on its owner.
            Owner = BraverenMessageBox.GetActiveWindow();
            _printCommand = new ModelCommand(PrintCommandExecute, PrintCanExecute);
            _exitCommand = new ModelCommand(ExitCommandExecute, null);
            _backCommand = new ModelCommand(BackCommandExecute, null);
            _forwardCommand = new ModelCommand(ForwardCommandExecute, null);
            _navigateToCommand = new ModelCommand(NavigateToCommandExecute, null);
            _toggleToolbarCommand = new ModelCommand(ToggleToolbarCommandExecute, null);
            DataContext = this;

            // Ctrl+F4 raises ApplicationCommands.Close, which the binding below handles by closing
            // the window.
            InputBindings.Add(new KeyBinding(ApplicationCommands.Close, Key.F4, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (o,e) => {Close();}));

            // These two handlers drive the Loading indicator and refresh the back and forward
            // buttons.
            webBrowser.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(webBrowser_Navigating);
            webBrowser.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(webBrowser_LoadCompleted);
        }

        /// <summary>
        /// Navigation starts in the constructor, before the window is shown. link is either a key
        /// of EStoreToolsCommands.EstoreLinks or a URL.
        /// </summary>
        public EstoreWindow(string link)
            : this()
        {
            NavigateTo(link);
        }

        /// <summary>
        /// Command for printing the html document in the webBrowser
        /// </summary>
        public System.Windows.Input.ICommand PrintCommand { get { return _printCommand; } }


        private void PrintCommandExecute(object parameter)
        {
            // Document is null before a page has loaded, or not an MSHTML document, and then
            // printing does nothing. Passing true lets MSHTML show its print dialog.
            var doc2 = webBrowser.Document as IHTMLDocument2;
            if (doc2 != null)
            {
                doc2.execCommand("Print", true, null);
            }
        }

        private bool PrintCanExecute(object param)
        {
            // The command stays enabled even before a page has loaded; execute then does nothing.
            return true;
        }


        /// <summary>
        /// Command for exiting the dialog
        /// </summary>
        public System.Windows.Input.ICommand ExitCommand { get { return _exitCommand; } }

        private void ExitCommandExecute(object parameter)
        {
            Close();
        }

        /// <summary>
        /// Command for navigating back (back menu item for example, alt + <-- )
        /// </summary>
        public System.Windows.Input.ICommand BackCommand { get { return _backCommand; } }

        private void BackCommandExecute(object parameter)
        {
            // WebBrowser.GoBack throws when there is no back entry, hence the check; the same
            // applies to GoForward below.
            if (webBrowser.CanGoBack)
            {
                webBrowser.GoBack();
            }
        }

        /// <summary>
        /// Command for navigating forwards (alt + -->)
        /// </summary>
        public System.Windows.Input.ICommand ForwardCommand { get { return _forwardCommand; } }

        private void ForwardCommandExecute(object parameter)
        {
            if (webBrowser.CanGoForward)
            {
                webBrowser.GoForward();
            }
        }

        /// <summary>
        /// Command for navigating to a predefined page (a certain eStore page)
        /// </summary>
        public System.Windows.Input.ICommand NavigateToCommand { get { return _navigateToCommand; } }

        private void NavigateToCommandExecute(object parameter)
        {
            if (parameter is string)
            {
                NavigateTo((string)parameter);
            }
        }

        /// <summary>
        /// Command that switches the visibility of the Toolbar
        /// </summary>
        public System.Windows.Input.ICommand ToggleToolbarCommand { get { return _toggleToolbarCommand; } }

        private void ToggleToolbarCommandExecute(object parameter)
        {
            IsToolBarVisible = !IsToolBarVisible;
        }

        /// <summary>
        /// Event handler that sets the IsPageLoading = true (for a loading indicator of some sorts)
        /// </summary>
        private void webBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            IsPageLoading = true;
        }

        /// <summary>
        /// Event handler that sets the IsPageLoading = false
        /// </summary>
        private void webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
         
            // CanGoBack and CanGoForward have no setters, so their change is announced here after
            // each load for the toolbar buttons bound to them.
            IsPageLoading = false;
            OnPropertyChanged("CanGoBack");
            OnPropertyChanged("CanGoForward");
        }

        /// <summary>
        /// Event handler for maximize button.
        /// Changes the window to the correct size.
        /// </summary>
        private void WindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            // IsMaximized is computed from WindowState, so its change has to be raised by hand.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            OnPropertyChanged("IsMaximized");
        }

        // Binding accessors

        /// <summary>
        /// Property for determining if the window is currently maximized or not
        /// </summary>
        public bool IsMaximized
        {
            get { return WindowState == WindowState.Maximized; }
        }

        /// <summary>
        /// Property for determining if we can go backward in the history
        /// </summary>
        public bool CanGoBack
        {
            get { return webBrowser.CanGoBack; }
        }

        /// <summary>
        /// Property for determining if we can go forward in the history
        /// </summary>
        public bool CanGoForward
        {
            get { return webBrowser.CanGoForward; }
        }

        // Manage property changed events

        /// <summary>
        /// The property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// OnPropertyChanged call that let's the world know about changes to properties.
        /// </summary>
        /// <param name="name"></param>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        // Support opening a page from the estoretools links

        /// <summary>
        /// Method that takes a predefined key as an argument and navigates to that page
        /// </summary>
        /// <param name="link"></param>
        private void NavigateTo(string link)
        {
            Dictionary<string, string> links = EStoreToolsCommands.EstoreLinks;
            // An exact key match uses the stored URL. Anything else, including a key in the wrong
            // case, is passed to Uri as given.
            if (links.ContainsKey(link))
            {
                webBrowser.Navigate(new Uri(links[link], UriKind.RelativeOrAbsolute));
            }
            else
            {
                webBrowser.Navigate(new Uri(link, UriKind.RelativeOrAbsolute));
            }
        }

        // Dispose
        protected override void OnClosed(EventArgs e)
        {
            // Releases the browser control when the window closes; a closed window cannot be shown
            // again.
            webBrowser.Dispose();
            base.OnClosed(e);
        }
    }
}
