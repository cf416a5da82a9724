/*
 * Hosts the lower library's group panel inside a scroll viewer and connects it to the
 * MediaLibraryModel found in its DataContext. A ModelChangeTracker raises installed and released
 * events. On install, the control subscribes to selection changes and points the model's UI
 * updates at this control's dispatcher. On release, it unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;

using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
  public partial class LowerLibraryControl : UserControl, IModelChangeTrackerTarget<LowerLibraryControl>
  {
    private SelectionModel<uint> _selectionModel;
    private ModelChangeTracker<LowerLibraryControl> _libModelTracker;
    /// <summary>
    /// The viewer height is recalculated from the panel's RowHeight whenever this is set. For
    /// example, 2 rows of height 20 give a height of 40.
    /// </summary>
    private int _visibleRowCount;

    public int VisibleRowCount {
      get {
        return _visibleRowCount;
      }
      set {
        _visibleRowCount        = value;
        scrollViewer.Height = lowerLibBrowserGroupPanel.RowHeight * value;
      }
    }

    private MediaLibraryModel LibModel {
      get {
        return DataContext as MediaLibraryModel;
      }
    }

    public ModelChangeTracker<LowerLibraryControl> ChangeTracker {
      get {
        return _libModelTracker;
      }
    }

    /// <summary>
    /// Runs the tracker's type-level Init once, before any instance creates a tracker.
    /// </summary>
    static LowerLibraryControl() {
      ModelChangeTracker<LowerLibraryControl>.Init();
    }

    public LowerLibraryControl() {
      InitializeComponent();
      
      _libModelTracker = new ModelChangeTracker<LowerLibraryControl>(this, null);
      
      _libModelTracker.ModelHandlerInstalled += OnModelHandlerInstalled;
      _libModelTracker.ModelHandlerReleased  += OnModelHandlerReleased;
    }

    private void OnGroupPanelSizeChanged(Object sender, SizeChangedEventArgs e) {
      // Every size change resets the viewer to one row, so its height follows the panel's current
      // RowHeight.
      VisibleRowCount = 1;
    }

    private void OnModelHandlerInstalled(object sender, EventArgs e) {
      // The selection model is stored so the release handler can unsubscribe from the same object
      // it subscribed to.
      _selectionModel = LibModel.SelectionModel;
      if (_selectionModel != null) {
        _selectionModel.SelectedItems.PropertyChanged += OnSelectionModelPropertyChanged;
      }
      // The dispatcher is assigned before updates are enabled, and then an immediate refresh is
      // requested.
      LibModel.UiDispatcher                         = Dispatcher;
      LibModel.IsUpdateViewEnabled                  = true;
      LibModel.UpdateViewImmediate(false);
    }

    private void OnModelHandlerReleased(object sender, EventArgs e) {
      if (_selectionModel != null) {
        _selectionModel.SelectedItems.PropertyChanged -= OnSelectionModelPropertyChanged;
      }
    }

    private void OnSelectionModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
    }
  }
}
