using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Media;


using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
  /// <summary>
  /// The purpose of this class is to build the context menus shown in the media browser in a consistent way. E.g. all names in dialog fields should work the same in all places.
  /// </summary>
  class ActionMenuBuilder
  {
    /// <summary>
    /// Kept so the click handler can hand the model and record to the action callback.
    /// </summary>
    private IMediaLibraryModel _libModel;
    private UInt32             _recordId;

    public ActionMenuBuilder(MenuBase actionMenu, IMediaLibraryModel libModel)
    {
      BuildMenu(actionMenu, libModel, DbRecord.InvalidId);
    }

    public ActionMenuBuilder(MenuBase actionMenu, IMediaLibraryModel libModel, UInt32 recordId)
    {
      BuildMenu(actionMenu, libModel, recordId);
    }

    private void BuildMenu(MenuBase actionMenu, IMediaLibraryModel libModel, UInt32 recordId)
    {
      _libModel = libModel;
      _recordId = recordId;

      // clear the current action menu
      actionMenu.Items.Clear();

      // extract BaseAction
      ICollection<ItemAction> listActions;
      // A valid record id gets that record's actions. DbRecord.InvalidId gets the universal
      // actions.
      if (recordId != DbRecord.InvalidId){ 
        listActions = libModel.GetRegisteredActions(recordId);
      } else {
        listActions = libModel.GetRegisteredUniversalActions();
      }

      bool lastActionWasSeparator = false;
      int count = 0;

      // loop through the list of actions
      foreach (ItemAction action in listActions) {
        // do not add any sequences of separators to the menu
        if (action.IsSeparator && lastActionWasSeparator == false && count > 0 && count < listActions.Count-1) {
          Separator separator = new Separator();
          actionMenu.Items.Add(separator);
          lastActionWasSeparator = true;
        }

        MenuItem currentItem = null;

        if (!String.IsNullOrEmpty(action.Label)) {
          // A label such as "Sort|By name" makes nested submenus. Existing items with the same
          // text are reused, so actions share parent menus.
          string[] items = action.Label.Split('|');
          ItemCollection addItemList = actionMenu.Items;

          foreach (string item in items) {
            // Matching works only on string headers. Headers built as TextBlocks, the ones with a
            // star, are never reused, so each gets a new item.
            currentItem = GetMenuItemByHeader(addItemList, item);
            if (currentItem == null) {
              Object menuHeader  = MenuHeaderFromString(item);

              // A "--" part adds a separator, and currentItem stays null. Later parts then look up
              // and add at the same level.
              if (menuHeader is Separator) {
                addItemList.Add(menuHeader);
              }
              else {
                currentItem = new MenuItem();
                currentItem.Header = menuHeader;

                addItemList.Add(currentItem);
              }
            }

            if (currentItem != null){
              addItemList = currentItem.Items;
              // The tooltip is set on every level of the path, so shared parent menus get the
              // tooltip of the last action that passed through them.
              if (action.LinkedTooltipInfoHolder != null) {
                LinkedToolTipEx.SetCaption (currentItem, action.LinkedTooltipInfoHolder.LinkedTooltipCaption);
                LinkedToolTipEx.SetContent (currentItem, action.LinkedTooltipInfoHolder.LinkedTooltipContent);
                LinkedToolTipEx.SetMediaCaption (currentItem, action.LinkedTooltipInfoHolder.LinkedTooltipMediaCaption);
                LinkedToolTipEx.SetMediaLink (currentItem, action.LinkedTooltipInfoHolder.LinkedTooltipMediaLink);
                LinkedToolTipEx.SetMoreInfoCaption (currentItem, action.LinkedTooltipInfoHolder.LinkedTooltipMoreInfoCaption);
                LinkedToolTipEx.SetMoreInfoLink (currentItem, action.LinkedTooltipInfoHolder.LinkedTooltipMoreInfoLink);
              }
            }
          }
        }

        // The last item on the path receives the click, tag and state. An action with no label
        // adds nothing.
        if (currentItem != null) {
          currentItem.Click += OnActionMenuItemClicked;
          currentItem.Tag = action;
          currentItem.IsChecked = action.IsChecked;
          currentItem.IsEnabled = action.IsEnabled;
          lastActionWasSeparator = false;
        }   
        count++ ;
      }
    }

    [Conditional("DEBUG")]
    private void AddDebugTooltip(MenuItem menuItem, double position)
    {
      // only show the tooltip when Control + Alt are pressed
      if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Alt))
        menuItem.ToolTip = position.ToString();
    }

    // replaces a string in the format "Sort By*Name" with a Textblock containing a path object as the delimitter.
    private Object MenuHeaderFromString(string menuHeaderString)
    {
      // "--" is a separator marker and is never shown as text.
      if (menuHeaderString == "--")
           return new Separator();
      else
      {
      
        // string parsing
        if (!menuHeaderString.Contains("*"))
          return menuHeaderString;

        var textBlock = new TextBlock();
        // Each '*' becomes a star glyph. For example, "Sort By*Name" gives "Sort By", a star, then
        // "Name". Empty parts from '*' at either end are skipped, but the star is still drawn.
        string[] words = menuHeaderString.Split(new Char[] { '*' }, StringSplitOptions.None);
        int count = 0;

        foreach (string word in words)
        {
          // if we are trying to add a blank string, don't bother
          if (word.Length > 0)
            textBlock.Inlines.Add(new Run(word));

          if (count < words.Length - 1)
          {
            // add the graphic to the middle of the text
            System.Windows.Shapes.Path star = new System.Windows.Shapes.Path();
            star.Style = Application.Current.FindResource("Skin02_Browser_ContextMenuContentPathStyle") as Style;
            star.Data = Application.Current.FindResource("SkinStarGeometry") as Geometry;

            InlineUIContainer container = new InlineUIContainer();
            container.Child = star;

            textBlock.Inlines.Add(container);
          }
          count++;
        }
        return textBlock;
      }
    }

    private MenuItem GetMenuItemByHeader(ItemCollection items, string header) {
      foreach (var item in items)  {
        MenuItem menuItem = item as MenuItem;
        if (menuItem != null && menuItem.Header as string == header) {
          return menuItem;
        }
      }
      return null;
    }

    private void OnActionMenuItemClicked(object sender, RoutedEventArgs e) {
      MenuItem item = sender as MenuItem;
      ItemAction action = item.Tag as ItemAction;

      if (action.ActionCallback != null) {
        // We expect the callback to have the form (IDbObject item, object tag, IMediaLibraryModel model)
        if (_recordId != DbRecord.InvalidId) {
           // Callbacks get the database object for this builder's record, or null when the menu
           // was built with universal actions.
           action.ActionCallback(_libModel.GetDbObject(_recordId), action.Tag, _libModel);
        }
        else {
          action.ActionCallback(null, action.Tag, _libModel);
        }
      }
    }
  }  
}
