/*
 * A panel with two two-state buttons that exposes their states as the bindable bool properties
 * ShowInfo and ShowCaption. A click toggles the property, which sets the button state and raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace MediaEditor
{
    /// <summary>
    /// Interaction logic for MediaEditorInfoPanel.xaml
    /// </summary>
    public partial class MediaEditorInfoPanel : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String PropName)
        {
            // The handler is copied first so the null check and the call use the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(PropName));
        }

        public MediaEditorInfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A button state of 0 reads as false and any other value as true; the setter writes back
        /// only 0 or 1.
        /// </summary>
        public bool ShowInfo
        {
            get { return InfoButton.State != 0; }
            set
            {
                // Change notification is raised only when the value actually differs, so setting
                // the same value twice raises it once.
                if (value != ShowInfo)
                {
                    InfoButton.State = value ? 1 : 0;
                    OnPropertyChanged("ShowInfo");
                }
            }
        }

        private void InfoButtonClick(object sender, RoutedEventArgs e)
        {
            ShowInfo = !ShowInfo;
        }

        public bool ShowCaption
        {
            get { return CaptionButton.State != 0; }
            set
            {
                if (value != ShowCaption)
                {
                    CaptionButton.State = value ? 1 : 0;
                    OnPropertyChanged("ShowCaption");
                }
            }
        }

        private void CaptionButtonClick(object sender, RoutedEventArgs e)
        {
            ShowCaption = !ShowCaption;
        }
    }
}
