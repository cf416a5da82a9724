/*
 * Code-behind for the editor's XAML user control; constructing it only builds the visual tree
 * declared in XAML.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
   /// <summary>
   /// Interaction logic for SoundstageExtEditorControl.xaml
   /// </summary>
   public partial class SoundstageExtEditorControl : UserControl
   {
      public SoundstageExtEditorControl()
      {
         InitializeComponent();
         
      }
   }
}
