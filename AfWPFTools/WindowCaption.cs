/*
 * Caption bar control that takes its default style by type and expects a WindowControlBox named
 * PART_WindowControlBox in its template. Pressing the left button drags the containing window. A
 * double-click toggles maximize through that control box when its maximize button is shown. When
 * the host is a BraverenWindow, applying the template copies its IsCloseWndVisible onto the
 * control box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;


namespace Braveren.AppFramework.WPF
{
  [TemplatePart(Name = "PART_WindowControlBox", Type = typeof(WindowControlBox))]
  public class WindowCaption : ContentControl
  {
    /// <summary>
    /// Static, so every caption returns the same ApplicationIcon.
    /// </summary>
    private static ImageSource s_AppIcon;
    private WindowControlBox m_WindowControlBox;

    public static readonly DependencyProperty ApplicationIconProperty;
    public static readonly DependencyProperty CornerRadiusProperty;

    static WindowCaption()
    {
      CornerRadiusProperty = DependencyProperty.Register
              (
                  "CornerRadius",
                  typeof(CornerRadius), typeof(WindowCaption),
                  new FrameworkPropertyMetadata(new CornerRadius(0))
              );
      DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCaption),
                                               new FrameworkPropertyMetadata(typeof(WindowCaption)));
    }

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    public ImageSource ApplicationIcon
    {
      get { return s_AppIcon; }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Null when the template lacks the part; each later use checks for that.
      m_WindowControlBox = GetTemplateChild("PART_WindowControlBox") as WindowControlBox;

      // Close-button visibility comes from the host only when it is a BraverenWindow. Otherwise the
      // control box keeps its own value.
      BraverenWindow braverenWindow = Window.GetWindow(this) as BraverenWindow;
      if (braverenWindow != null && m_WindowControlBox != null)
      {
        // Hide Close button
        m_WindowControlBox.IsCloseVisible = braverenWindow.IsCloseWndVisible;
      }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      // Null when the caption is not inside a window, and then no drag starts.
      Window window = Window.GetWindow(this);
      if (window != null)
        window.DragMove();
    }

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      if (m_WindowControlBox != null && m_WindowControlBox.IsMaximizeVisible)
        m_WindowControlBox.ToggleMaximize();
      // Marked handled even when nothing was toggled, so the double-click does not travel further.
      e.Handled = true;
    }
  }
}
