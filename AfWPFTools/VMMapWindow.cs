/*
 * Window hosting one VMMap that fills its grid. The map is created on Loaded, replaced by a new
 * one at the new size on each SizeChanged, and disposed on Unloaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
  public class VMMapWindow : Window
  {
    Grid _grid;
    public VMMapWindow()
    {
      Title = "VMMap (black=free, red=commit, blue=reserved)";
      Width = 500;
      Height = 500;
      WindowStyle = WindowStyle.SingleBorderWindow;
      _grid = new Grid();
      Content = _grid;
      Loaded += VMMapWindow_Loaded;
      Unloaded += VMMapWindow_Unloaded;
      SizeChanged += VMMapWindow_SizeChanged;
    }

    /// <summary>
    /// Disposes any existing VMMap child first, which stops its timer. Then, unless bClear is set,
    /// it adds a fresh map sized to the grid's ActualWidth and ActualHeight, truncated to int.
    /// </summary>
    void SetMap(bool bClear)
    {
      VMMap map = _grid.Children.Count > 0 ? _grid.Children[0] as VMMap : null;
      if (map!=null)
      {
        _grid.Children.Clear();
        map.Dispose();
      }
      if (!bClear)
        _grid.Children.Add(new VMMap((int) _grid.ActualWidth, (int) _grid.ActualHeight));
    }

    void VMMapWindow_Loaded(object sender, RoutedEventArgs e)
    {
      SetMap(false);
    }

    void VMMapWindow_Unloaded(object sender, RoutedEventArgs e)
    {
      SetMap(true);
    }

    void VMMapWindow_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      SetMap(false);
    }
  }
}
