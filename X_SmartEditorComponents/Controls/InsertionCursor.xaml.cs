using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
  /// <summary>
  /// Interaction logic for InsertionCursor.xaml
  /// </summary>
  public partial class InsertionCursor : UserControl
  {
    /// <summary>
    /// No logic of its own; the XAML declares an empty control.
    /// </summary>
    public InsertionCursor()
    {
      InitializeComponent();
    }
  }
}
