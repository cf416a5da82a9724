/*
 * View model bound to the shared linked-tooltip popup. It holds strings copied from an element's
 * attached properties and raises PropertyChanged when they change. It offers two commands:
 * closing, which passes true to CloseToolTipHandler, and following a link, which starts the chosen
 * link with a language id appended and then passes false. LinkedToolTipEx sets the handler when it
 * opens the popup and clears it on close.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF {
    using ICommand = System.Windows.Input.ICommand;
    internal class ToolTipDataContext : System.ComponentModel.INotifyPropertyChanged {

        private readonly ICommand _closeCommand;
        private readonly ICommand _gotoLinkCommand;

        /// <summary>
        /// Set while this context is on screen; the argument tells whether the user closed the
        /// popup directly (true) or by following a link (false).
        /// </summary>
        internal Action<bool> CloseToolTipHandler { get; set; }

        public ToolTipDataContext() {
            // Always executable; passing true makes the owner treat this as a user close.
            _closeCommand = new ModelCommand(o =>
                                                 {
                                                     this.CloseToolTipHandler(true);
                                                 },
                                                 parameter => true);

            // Always executable; GoToLinkCommandExecute decides from the parameter which link to
            // follow.
            _gotoLinkCommand = new ModelCommand(GoToLinkCommandExecute,
                                                 parameter => true);
        }

        #region ICommands

        public ICommand CloseCommand {
            get { return _closeCommand; }
        }

        public ICommand GoToLinkCommand {
            get { return _gotoLinkCommand; }
        }

        /// <summary>
        ///   The parameter is only MediaLink or MoreInfoLink
        /// </summary>
        private void GoToLinkCommandExecute(object parameter) {
            LinkType linkType;
            string link = string.Empty;

            // The parameter's text must name a LinkType member, or its numeric value;
            // Enum.TryParse matches names case-sensitively, and anything else does nothing.
            if (!Enum.TryParse(parameter.ToString(), out linkType)) return;

            switch (linkType) {
                case LinkType.MediaLink:
                    link = MediaLink;
                    break;
                case LinkType.MoreInfoLink:
                    link = MoreInfoLink;
                    break;
            }

            // An empty result, including a LinkType member that the switch does not list, leaves
            // the tooltip open.
            if (!string.IsNullOrEmpty(link)) {
                try {
                    // Only absolute, well-formed URIs are started; a relative or malformed link is
                    // skipped, but the tooltip still closes below.
                    if (Uri.IsWellFormedUriString(link, UriKind.Absolute)) { 
                        var urlBuilder = new StringBuilder(link);
                        // The id is appended with '&', so the link is expected to carry a query
                        // already. Example: a link ending in '?id=3' under a German UI culture
                        // becomes '?id=3&langue_id=4'.
                        urlBuilder.AppendFormat("&langue_id={0}", CurrentLanguageId);
                        Process.Start(new ProcessStartInfo(urlBuilder.ToString()));
                    }
                } catch (Exception ex) {
                    throw ex;
                }

                // Passes false, so DontAskAgainHandler is not invoked.
                if (this.CloseToolTipHandler != null) this.CloseToolTipHandler(false);
            }
        }

        /// <summary>
        /// Maps the two-letter ISO name of the current thread's UI culture to an id string; any
        /// language not listed keeps the default.
        /// </summary>
        private string CurrentLanguageId {
            get {
                string languageId = "7"; //en
                switch (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName) {
                    case "de":
                        languageId = "4";
                        break;
                    case "fr":
                        languageId = "1";
                        break;
                    case "nl":
                        languageId = "6";
                        break;
                    case "es":
                        languageId = "5";
                        break;
                    case "it":
                        languageId = "3";
                        break;
                    case "ja":
                        languageId = "9";
                        break;
                }
                return languageId;
            }
        }

        #endregion ICommands

        #region fields

        private string _caption;
        private string _content;
        private string _mediaCaption;
        private string _mediaLink;
        private string _moreInfoCaption;
        private string _moreInfoLink;
        private LinkedToolTipPlacement _placement;

        #endregion fields

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event with this instance as sender and does nothing while no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged Members

        #region properties

        /// <summary>
        /// IsCaptionVisible is derived from this field, so the setter notifies both names.
        /// </summary>
        public string Caption {
            get { return _caption; }
            set {
                if (_caption != value) {
                    _caption = value;
                    OnPropertyChanged("Caption");
                    OnPropertyChanged("IsCaptionVisible");
                }
            }
        }

        /// <summary>
        /// False for a null or empty caption; bindings learn of changes through the Caption setter.
        /// </summary>
        public bool IsCaptionVisible { get { return !string.IsNullOrEmpty(_caption); } }

        public string Content
        {
            get { return _content; }
            set {
                if (_content != value) {
                    _content = value;
                    OnPropertyChanged("Content");
                }
            }
        }

        public string MediaCaption {
            get { return _mediaCaption; }
            set {
                if (_mediaCaption != value) {
                    _mediaCaption = value;
                    OnPropertyChanged("MediaCaption");
                }
            }
        }

        public string MediaLink
        {
            get { return _mediaLink; }
            set {
                if (_mediaLink != value) {
                    _mediaLink = value;
                    OnPropertyChanged("MediaLink");
                }
            }
        }
        
        public string MoreInfoCaption {
            get { return _moreInfoCaption; }
            set {
                if(_moreInfoCaption != value) {
                    _moreInfoCaption = value;
                    OnPropertyChanged("MoreInfoCaption");
                }
            }
        }

        public string MoreInfoLink {
            get { return _moreInfoLink; }
            set {
                if (_moreInfoLink != value) {
                    _moreInfoLink = value;
                    OnPropertyChanged("MoreInfoLink");
                }
            }
        }

        /// <summary>
        /// Copied from the attached Placement property and compared with != before notifying.
        /// </summary>
        public LinkedToolTipPlacement Placement {
            get { return _placement; }
            set {
                if (_placement != value) {
                    _placement = value;
                    OnPropertyChanged("Placement");
                }
            }
        }

        /// <summary>
        /// The element the tooltip belongs to. LinkedToolTipEx uses it as the popup's
        /// PlacementTarget and for its mouse checks. Changing it raises no notification.
        /// </summary>
        public UIElement Element { get; set; }

        #endregion properties
    }
}
