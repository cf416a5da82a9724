/*
 * Holds one browser view's display style, display options, item sort order and group sort order.
 * These can be defaulted, copied from another view, or persisted. All six values are stored as
 * integers in a single dictionary string under the key preset + "_view" in the category given. The
 * ISettings service is fetched once and shared by all instances.
 */
using System;
using System.ComponentModel;

using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
  public class ViewSettings
  {
    // Preferences that govern the assetview
    public ItemDisplayStyle ItemDisplay;    // name style preferences
    public ItemDisplayOptions DisplayOptions;

    // sort key for the assets in lists
    public BrowserSortKey SortKey;           // sorting of an item within one list
    public ListSortDirection SortOrder;      // sorting direction
    

    // sort key for groups
    public BrowserSortKey GroupKey;          // sorting of groups
    public ListSortDirection GroupOrder;     // sorting direction for groups 

    /// <summary>
    /// The service is resolved in the static constructor; WriteToSettings returns without saving if
    /// it is null.
    /// </summary>
    static ISettings _settings;

    static ViewSettings()
    {
      _settings    = PublicInterface.Get<ISettings>();
    }

    public ViewSettings()
    {
      ItemDisplay = ItemDisplayStyle.Text;
      DisplayOptions      = ItemDisplayOptions.None;
      GroupKey            = BrowserSortKey.CreationDate;
      GroupOrder          = ListSortDirection.Ascending;
      SortKey             = BrowserSortKey.FileName;
      SortOrder           = ListSortDirection.Ascending;
    }

    public void CopyFrom(ViewSettings otherView)
    {
      ItemDisplay = otherView.ItemDisplay;
      DisplayOptions = otherView.DisplayOptions;
      GroupKey = otherView.GroupKey;
      GroupOrder = otherView.GroupOrder;
      SortKey = otherView.SortKey;
      SortOrder = otherView.SortOrder;
    }

    /// <summary>
    /// The parameter order is sort key and order first, then group key and order, unlike the field
    /// order in the default constructor.
    /// </summary>
    public ViewSettings(ItemDisplayStyle s, ItemDisplayOptions o, BrowserSortKey sk, ListSortDirection so, BrowserSortKey gk, ListSortDirection go)
    {
      ItemDisplay = s;
      DisplayOptions = o;
      SortKey = sk;
      SortOrder = so;
      GroupKey = gk;
      GroupOrder = go;      
    }

    public void ReadFromSettings(String category, String preset)
    {
      // Only the "Audio" preset defaults to the waveform display; every other preset defaults to
      // text.
      ItemDisplayStyle viewModeDefault = preset == "Audio" ? ItemDisplayStyle.Waveform : ItemDisplayStyle.Text;

      // A missing entry reads as an empty string, and each key then falls back to its default
      // below. These defaults match the parameterless constructor except for the Audio display
      // style.
      String viewString                = _settings.ReadSettingString(category, preset + "_view", "");
      DictionaryString dict            = new DictionaryString(viewString);

      // The enum casts are unchecked, so any stored integer is accepted as a value.
      ItemDisplay = (ItemDisplayStyle)dict.GetInt("ItemDisplay",     (int)viewModeDefault);
      DisplayOptions           = (ItemDisplayOptions)dict.GetInt("ItemDisplayOptions",     (int)ItemDisplayOptions.None);

      GroupKey                 = (BrowserSortKey) dict.GetInt("GroupKey",        (int)BrowserSortKey.CreationDate);
      GroupOrder               = (ListSortDirection) dict.GetInt("GroupOrder",   (int)ListSortDirection.Ascending);

      SortKey                  = (BrowserSortKey) dict.GetInt("SortKey",         (int)BrowserSortKey.FileName);
      SortOrder                = (ListSortDirection) dict.GetInt("SortOrder",    (int)ListSortDirection.Ascending);
    }

    public void WriteToSettings(String category, String preset)
    {
      if (_settings == null)
        return;
      DictionaryString dict     = new DictionaryString();
      dict.AddInt("ItemDisplay",                   (int)ItemDisplay);
      dict.AddInt("ItemDisplayOptions",            (int)DisplayOptions);
      dict.AddInt("GroupKey",                      (int)GroupKey);
      dict.AddInt("GroupOrder",                    (int)GroupOrder);
      dict.AddInt("SortKey",                       (int)SortKey);
      dict.AddInt("SortOrder",                     (int)SortOrder);

      // The whole view is saved as one string, so each write replaces every previously stored
      // field for this preset.
      _settings.WriteSettingString(category, preset + "_view", dict.ToString());
    }
  }
}
