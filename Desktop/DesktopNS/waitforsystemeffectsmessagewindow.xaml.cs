/*
 * Show checks ten times, sleeping 100 ms while the wanted priority group isn't ready, and only if
 * it still isn't ready opens a message window centred on the main window, modal when the caller
 * asks to block. The window listens for PostPrioGroupInitialized from load until close and closes
 * itself once a group at or above its priority reports, or at once when the group is already done
 * or no effect manager exists.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.TaltaNia;



namespace DesktopNS
{
  /// <summary>
  /// Helper window that is displayed while we wait for system effects to be loaded.
  /// If we open a movie or app on an otherwise empty timeline, this could take a while, and if that happens, trimming the movie
  /// would fail, since there are no system compositions available.
  /// </summary>
  public partial class WaitForSystemEffectsMessageWindow : Window
  {
    IEffectManager effman = null;
    OperatorLoadingPriority _effectprio = OperatorLoadingPriority.Content;

    public WaitForSystemEffectsMessageWindow(OperatorLoadingPriority prio)
    {
      _effectprio = prio;
      InitializeComponent();
      this.Loaded += OnLoaded;
    }


    void OnLoaded(object sender, EventArgs e)
    {
      effman = PublicInterface.Get<IEffectManager>();

      if (effman == null)
      {
        _close();
        return;
      }

      // Subscribing before the check means a group that finishes in between still closes the
      // window.
      effman.PostPrioGroupInitialized += OnPrioGroupInitialized;
      if (effman.IsPrioGroupInitialized(_effectprio))
        _close();

      // msgSystem shows only for System priority; every other priority shows msgAll.
      msgSystem.Visibility = (_effectprio == OperatorLoadingPriority.System) ? Visibility.Visible : Visibility.Collapsed;
      msgAll.Visibility = (_effectprio != OperatorLoadingPriority.System) ? Visibility.Visible : Visibility.Collapsed;

      Activate();
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      if (effman != null)
        effman.PostPrioGroupInitialized -= OnPrioGroupInitialized;
    }

    void OnPrioGroupInitialized(object sender, OperatorLoadingPriority prio, System.Collections.Generic.List<string> directories, ref bool bContinue)
    {
      if (prio >= _effectprio)
        _close();
    }

    void _close()
    {
      // Close is queued on the window's dispatcher rather than called directly, so it runs on that
      // thread and after the current handler returns.
      this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() => { this.Close(); }));
    }
  }

  public class WaitForSystemEffectsMessage
  {
    public static void Show(bool bBlockCallingThread, bool bOnlySystemEffects)
    {
      IEffectManager effman = PublicInterface.Get<IEffectManager>();
      
      if (effman == null)
        return;

      OperatorLoadingPriority prio = bOnlySystemEffects ? OperatorLoadingPriority.System : OperatorLoadingPriority.Content;
      for (int i = 0; i < 10; i++)
      {
        if (!effman.IsPrioGroupInitialized(prio))
          System.Threading.Thread.Sleep(100);
      }
      if (!effman.IsPrioGroupInitialized(prio))
      {
        Window actWindow = Application.Current.MainWindow;
        Rect actWindowRect = new Rect(actWindow.Left, actWindow.Top, actWindow.ActualWidth, actWindow.ActualHeight);
          DesktopNS.WaitForSystemEffectsMessageWindow window = new DesktopNS.WaitForSystemEffectsMessageWindow(prio);

        // Example: a main window at Left 100 and 1000 wide with a 400-wide message window gives
        // Left 100 + (1000 - 400) / 2 = 400.
        window.Left = actWindowRect.Left + (actWindowRect.Width - window.Width) / 2;
        window.Top = actWindowRect.Top + (actWindowRect.Height - window.Height) / 2;
        window.Owner = actWindow;

        if (bBlockCallingThread)
          window.ShowDialog();
        else
          window.Show();
      }
    }
  }
}
