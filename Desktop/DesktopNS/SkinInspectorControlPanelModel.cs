using System;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Skins;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.Desktop;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;

using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using Braveren.NGStudio.ElromexTools;

namespace DesktopNS
{
  /// <summary>
  /// Settings panel with a single list property that picks the active skin from the names the skin
  /// service provides.
  /// </summary>
  public class SkinInspectorControlPanelModel : InspectorControlPanelModel
  {
    #region Constructor

    private ISkin _skin;

    public SkinInspectorControlPanelModel():
      base()
    {
      _skin = PublicInterface.Get<ISkin>();

      // setting value properties bag
      ValuePropertyBag propertyBag = new ValuePropertyBag("Skin");

      // Skin Section
      ValuePropertyItemList skinSection = new ValuePropertyItemList(
          "Skin",
          "Skin",
          true,
          true,
          false,
          null,
          OnSkinChange);
      // Each item's list position becomes the index assigned to SkinIndex, so the order must match
      // SkinNames.
      foreach (string skinName in _skin.SkinNames)
      {
        skinSection.AddItem(skinName);
      }
      // Index 1 is selected as the default, which needs at least two skin names.
      skinSection.SelectedItem = 1;  // True for !Dark Skin
      
      propertyBag.Add(skinSection);
      
      // setting  the models property bag
      PropertyBag = propertyBag;

      // Settings are set on the property bag, now we need to sync that to the UI
      OnClose(true);

    }

    #endregion

    #region Publics

    /// <summary>
    /// The Guid is fixed so this panel keeps the same identity on every run.
    /// </summary>
    public override Guid Id
    {
      get
      {
        // This need to be unique for all the settings panel implementations.
        return new Guid("7E7AE639-661A-4445-9E6C-1280583326E0");
      }
    }


    #endregion

    #region Private Methods

    private void OnSkinChange(ValuePropertyBase sender, string propertyName)
    {
      _skin.SkinIndex = (sender as ValuePropertyItemList).SelectedItem;
    }

    /// <summary>
    /// Applies the selection whatever the value of apply, and the constructor calls this to push
    /// the default skin.
    /// </summary>
    public override void OnClose(bool apply)
    {
      // Relies on the skin list being the first and only property in the bag.
      _skin.SkinIndex = (PropertyBag[0] as ValuePropertyItemList).SelectedItem;

    }

    #endregion
  }
  

}
