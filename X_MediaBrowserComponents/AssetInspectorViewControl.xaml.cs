/*
 * Hosts the asset inspector view and wires it to the AssetInspectorModel in DataContext. Detail is
 * kept locally and copied to the model when set and again in OnLoaded. OnLoaded also gives the
 * model a DelayedInvoke bound to this control's Dispatcher, turns on database change tracking and
 * subscribes to model changes; OnUnloaded reverses this by zeroing Detail, unsubscribing and
 * stopping tracking.
 */
using System.Windows;


using Braveren.AppFramework.WPF;
using System.ComponentModel;
using Braveren.NGStudio.Api;
using System.Windows.Threading;
using Braveren.NGStudio.ElromexTools;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for AssetInspectorViewControl.xaml
    /// </summary>
    public partial class AssetInspectorViewControl : UserControlView
    {
        public override string ViewName { get { return "AssetInspector"; } }

        private AssetInspectorLevelOfDetail _lod;
        public AssetInspectorLevelOfDetail Detail
        {
            get { return _lod; }
            // The value is stored even with no model attached, so OnLoaded can still apply it.
            set { _lod = value; AssetInspectorModel model = DataContext as AssetInspectorModel;
            if (model != null)
                {
                    model.Detail = _lod;
                } }
        }

        public AssetInspectorViewControl()
        {
            InitializeComponent();
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            AssetInspectorModel model = DataContext as AssetInspectorModel;
            model.Detail = _lod;
            model.DelayedInvoke = new DelayedInvoke(this.Dispatcher, DispatcherPriority.Normal);
            model.IsTrackingDbChanges = true;

            // Removing before adding keeps one subscription if OnLoaded runs again for the same
            // model.
            model.PropertyChanged -= OnModelPropertyChanged;
            model.PropertyChanged += OnModelPropertyChanged;
        }

        public void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AssetInspectorModel model = DataContext as AssetInspectorModel;
            model.Detail = 0;
            model.PropertyChanged -= OnModelPropertyChanged;
            model.IsTrackingDbChanges = false;
        }

        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FirstAsset" )
            {
                AssetInspectorModel model = DataContext as AssetInspectorModel;
                // Hidden rather than Collapsed keeps the thumbnail's layout space while no asset
                // is shown.
                thumbnail.Visibility = (model.FirstAsset == null)? Visibility.Hidden : Visibility.Visible;
            }
        }
    }
}
