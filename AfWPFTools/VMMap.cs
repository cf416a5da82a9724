/*
 * Image whose pixels are refilled once per second by the native FillVMMap. The constructor creates
 * an IopBitmap as Source and starts a timer whose ticks run the fill and then invalidate the
 * bitmap. This continues until Dispose stops the timer and releases the bitmap.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
  public class VMMap : Image, IDisposable
  {
    IopBitmap _bitmap;
    [DllImport("AfBaseToolsCPP.dll")]
    public static extern void FillVMMap(IntPtr pImg, int Width, int Height);
    DispatcherTimer _UITimer;

    public VMMap(int Width, int Height)
    {
      _bitmap = new IopBitmap(Width, Height, true);
      Source = _bitmap.IoBitmap;
      // This DispatcherTimer constructor starts the timer at once, on the creating thread's
      // dispatcher.
      _UITimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal,
                                      UpdateMap, Dispatcher.CurrentDispatcher);
    }

    ~VMMap()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    bool _disposed;
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        // Set first, so later Dispose calls do nothing and ticks still queued return early.
        _disposed = true;
        _UITimer.Stop();
        _bitmap.Dispose();
      }
    }
    void UpdateMap(object sender, EventArgs e)
    {
      if (_disposed)
        return;
      FillVMMap(_bitmap.RawData, _bitmap.Width, _bitmap.Height);
      _bitmap.IoBitmap.Invalidate();
    }
  }
}
