/*
 * Rebuilds the view-options menu entries each time the control's DataContext changes, reading the
 * library model from that DataContext. Each entry gets a translated caption and an icon geometry
 * looked up from resources. If the DataContext is not an IMediaLibraryModel, the list is left
 * empty.
 */
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using System.Collections.ObjectModel;
using System.Windows;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
  /// <summary>
  /// Interaction logic for ViewMenus.xaml
  /// </summary>
  public partial class ViewMenus : UserControl
  {
    /// <summary>
    /// The collection instance is created once and only cleared and refilled, so bindings to it see
    /// each change.
    /// </summary>
    public ObservableCollection<OptionsItem> OptionsList { get; private set; }

    public ViewMenus()
    {
      this.OptionsList = new ObservableCollection<OptionsItem>();
      // Subscribed before InitializeComponent, so a DataContext set while the XAML loads also
      // triggers a rebuild.
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(ViewMenus_DataContextChanged);
      InitializeComponent();
    }

    private void ViewMenus_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      UpdateThumbnailOptions();
    }

    private void UpdateThumbnailOptions()
    {
      // delete stale thumbnail options
      this.OptionsList.Clear();

      if (LibModel == null)
      {
        return;
      }

      // The order of these calls is the order of the menu; the filename entry sits just before the
      // shortcut entry.
      this.AddThumbnailOption(ThumbnailOptions.Rating, "Thumbnailview.Ratings", "Path_Rating");
      this.AddThumbnailOption(ThumbnailOptions.Stereoscopic, "Thumbnailview.StereoscopicIndicator", "Path_Stereoscopic");
      this.AddThumbnailOption(ThumbnailOptions.Infoicon, "Thumbnailview.Infoicon", "Path_Infoicon");
      this.AddThumbnailOption(ThumbnailOptions.Corrections, "Thumbnailview.CorrectionsIndicator", "Path_Corrections");
      this.AddThumbnailOption(ThumbnailOptions.Collections, "Thumbnailview.Collectionindicator", "Path_Collections");
      // The tags indicator is offered only while the tags feature is enabled.
      if (LibModel.IsFeatureEnabled[PixieFeatureenum.tags.ToString()])
      {
          this.AddThumbnailOption(ThumbnailOptions.Tags, "Thumbnailview.tagindicator", "Path_Tags");
      }
      this.AddThumbnailOption(ThumbnailOptions.Checkmark, "Thumbnailview.UsedMediaIndicator", "Path_UsedMedia");

      this.OptionsList.Add(new ItemDisplayItem(ItemDisplayOptions.Filename, StringTranslator.GetString("libraryViewTextOptionString"), this.LibModel, this.TryFindResource("Path_Filename") as System.Windows.Media.Geometry));

      this.AddThumbnailOption(ThumbnailOptions.Shortcut, "Thumbnailview.ShortcutIndicator", "Path_Shortcut");
    }

    private void AddThumbnailOption(ThumbnailOptions option, string translationKey, string iconKey)
    {
      // Yields null when the key is missing or the resource is not a Geometry.
      var iconGeometry = this.TryFindResource(iconKey) as System.Windows.Media.Geometry;
      var thumbOption = new ThumbnailItem(option, StringTranslator.GetString(translationKey), this.LibModel, iconGeometry);
      this.OptionsList.Add(thumbOption);
    }

    private IMediaLibraryModel LibModel
    {
      get
      {
        return this.DataContext as IMediaLibraryModel;
      }
    }
  }
}
