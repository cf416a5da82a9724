/*
 * Defines a bare WPF control whose static constructor points its default style key at its own
 * type, so its look comes from a theme style keyed by that type.
 */
using System.Windows;
using System.Windows.Controls;


using Braveren.NGStudio.Api;
using Braveren.NGStudio.Desktop;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.AppFramework;


namespace Desktop
{
  /// <summary>
  /// Class which represents a simple text block Control.
  /// </summary>
  public  class InspectorItemTextBlock : Control
  {
    static InspectorItemTextBlock()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(InspectorItemTextBlock), new FrameworkPropertyMetadata(typeof(InspectorItemTextBlock)));
    }

    public InspectorItemTextBlock():base()
    {}
  
  }
}
