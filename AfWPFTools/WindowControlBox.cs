/*
 * Minimize, maximize/restore and close buttons for the window that contains the control.
 * OnApplyTemplate finds the three optional button parts and hooks their Click events. It also
 * subscribes to the host window's StateChanged and sets minimize and maximize visibility from the
 * host's ResizeMode. Each button acts on Window.GetWindow(this) at click time and does nothing
 * without a host window. ToggleMaximize is public so that WindowCaption's double-click can reuse
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Braveren.AppFramework.WPF
{
  [TemplatePart(Name = "PART_ButtonClose", Type = typeof(ButtonBase))]
  [TemplatePart(Name = "PART_ButtonMinimize", Type = typeof(ButtonBase))]
  [TemplatePart(Name = "PART_ButtonMaximize", Type = typeof(ToggleButton))]
  public class WindowControlBox : Control
  {
    private ButtonBase m_ButtonClose;
    private ButtonBase m_ButtonMinimize;
    private ToggleButton m_ButtonMaximize;

    /// <summary>
    /// All three flags default to true. OnApplyTemplate overwrites the minimize and maximize flags
    /// from the host's ResizeMode, but close visibility is left to outside code such as
    /// WindowCaption.
    /// </summary>
    public static readonly DependencyProperty IsMinimizeVisibleProperty;
    public static readonly DependencyProperty IsMaximizeVisibleProperty;
    public static readonly DependencyProperty IsCloseVisibleProperty;

    static WindowControlBox()
    {
      IsMinimizeVisibleProperty = DependencyProperty.Register
              (
                  "IsMinimizeVisible",
                  typeof(bool), typeof(WindowControlBox),
                  new UIPropertyMetadata(true)
              );
      IsMaximizeVisibleProperty = DependencyProperty.Register
              (
                  "IsMaximizeVisible",
                  typeof(bool), typeof(WindowControlBox),
                  new UIPropertyMetadata(true)
              );
      IsCloseVisibleProperty = DependencyProperty.Register
              (
                  "IsCloseVisible",
                  typeof(bool), typeof(WindowControlBox),
                  new UIPropertyMetadata(true)
              );

      DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowControlBox),
                                               new FrameworkPropertyMetadata(typeof(WindowControlBox)));
    }

    public bool IsMinimizeVisible
    {
      get { return (bool)GetValue(IsMinimizeVisibleProperty); }
      set { SetValue(IsMinimizeVisibleProperty, value); }
    }

    public bool IsMaximizeVisible
    {
      get { return (bool)GetValue(IsMaximizeVisibleProperty); }
      set { SetValue(IsMaximizeVisibleProperty, value); }
    }

    public bool IsCloseVisible
    {
      get { return (bool)GetValue(IsCloseVisibleProperty); }
      set { SetValue(IsCloseVisibleProperty, value); }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Each part is optional: a missing or differently typed part stays null and gets no handler.
      m_ButtonClose = GetTemplateChild("PART_ButtonClose") as ButtonBase;
      if (m_ButtonClose != null)
      {
        m_ButtonClose.Click += OnClose;
      }

      m_ButtonMaximize = GetTemplateChild("PART_ButtonMaximize") as ToggleButton;
      if (m_ButtonMaximize != null)
      {
        m_ButtonMaximize.Click += OnMaximize;
      }

      m_ButtonMinimize = GetTemplateChild("PART_ButtonMinimize") as ButtonBase;
      if (m_ButtonMinimize != null)
      {
        m_ButtonMinimize.Click += OnMinimize;
      }

      // Null when the control is not inside a window; then the visibility flags keep their
      // defaults and state changes are not tracked.
      Window window = Window.GetWindow(this);

      if (window != null)
      {
        // Update restore button on state changed
        window.StateChanged += OnStateChanged;
        // Disable maximize button when the window cannot be resized
        IsMinimizeVisible = (window.ResizeMode != ResizeMode.NoResize);
        // Maximize shows only for CanResize and CanResizeWithGrip. CanMinimize therefore keeps
        // minimize but hides maximize, and NoResize hides both.
        IsMaximizeVisible =
            (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip);
      }
    }

    private void OnStateChanged(object sender, EventArgs e)
    {
      if (m_ButtonMaximize != null)
      {
        // Keeps the toggle's checked state in line with the window, also when the state changes by
        // means other than this button.
        m_ButtonMaximize.IsChecked = (((Window)sender).WindowState == WindowState.Maximized);
      }
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
      Window window = Window.GetWindow(this);

      if (window != null)
      {
        window.Close();
      }
    }

    private void OnMaximize(object sender, RoutedEventArgs e)
    {
      ToggleMaximize();
    }

    private void OnMinimize(object sender, RoutedEventArgs e)
    {
      Window window = Window.GetWindow(this);

      if (window != null)
      {
        window.WindowState = WindowState.Minimized;
      }
    }

    /// <summary>
    /// Switches between Normal and Maximized only; a minimized window is left as it is.
    /// </summary>
    public void ToggleMaximize()
    {
      Window window = Window.GetWindow(this);

      if (window != null)
      {
        if (window.WindowState == WindowState.Maximized)
          window.WindowState = WindowState.Normal;
        else if (window.WindowState == WindowState.Normal)
          window.WindowState = WindowState.Maximized;
      }
    }
  }
}
