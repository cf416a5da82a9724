/*
 * Hosts a LocalFolders model as its DataContext and turns the model's selection notifications into
 * a bubbling routed event. The model is created only when OnLoaded runs, so SelectedFolders can be
 * enumerated only after that. The event carries no data; handlers read SelectedFolders to get the
 * current paths. Two Style dependency properties let the host supply styles for the tree and its
 * check boxes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Interaction logic for FolderPicker.xaml
    /// </summary>
    public partial class FolderPicker : UserControl
    {
        public event RoutedEventHandler SelectedFoldersChanged
        {
            add { AddHandler(SelectedFoldersChangedEvent, value); }
            remove { RemoveHandler(SelectedFoldersChangedEvent, value); }
        }
        /// <summary>
        /// Bubble routing lets any ancestor element handle the event without holding a reference to
        /// this control.
        /// </summary>
        public static readonly RoutedEvent SelectedFoldersChangedEvent = EventManager.RegisterRoutedEvent("SelectedFoldersChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FolderPicker));

        public Style TreeViewStyle
        {
            get { return (Style)GetValue(TreeViewStyleProperty);  }
            set { SetValue(TreeViewStyleProperty, value); }
        }
        /// <summary>
        /// Defaults to null; a change invalidates this control's measure and arrange.
        /// </summary>
        public static readonly DependencyProperty TreeViewStyleProperty = DependencyProperty.Register(
            "TreeViewStyle",
            typeof(Style),
            typeof(FolderPicker),
            new FrameworkPropertyMetadata((null), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public Style TreeViewCheckBoxStyle
        {
            get { return (Style)GetValue(TreeViewCheckBoxStyleProperty); }
            set { SetValue(TreeViewCheckBoxStyleProperty, value); }
        }
        public static readonly DependencyProperty TreeViewCheckBoxStyleProperty = DependencyProperty.Register(
            "TreeViewCheckBoxStyle",
            typeof(Style),
            typeof(FolderPicker),
            new FrameworkPropertyMetadata((null), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));


        public FolderPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until OnLoaded runs; replaced by a new model on each run.
        /// </summary>
        private LocalFolders _localFolders;

        public IEnumerable<string> SelectedFolders
        {
            // An iterator, so nothing is read until enumeration starts, and it then walks the
            // model's live collection; changing the selection during that walk makes the
            // collection's enumerator throw.
            get
            {
                foreach (string folder in _localFolders.SelectedFolders)
                {
                    yield return folder;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            _localFolders = new LocalFolders();
            // Subscribed before the DataContext is set, so no notification from the new model is
            // missed.
            _localFolders.PropertyChanged += new PropertyChangedEventHandler(OnLocalFoldersPropertyChanged);

            DataContext = _localFolders;
        }

        public void OnLocalFoldersPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The model raises only this name, once for every folder property change, so the event
            // can fire without the set of paths changing.
            if (args.PropertyName == "SelectedFolders")
            {
                RoutedEventArgs eArgs = new RoutedEventArgs(SelectedFoldersChangedEvent);
                RaiseEvent(eArgs);
            }
        }

    }
}
