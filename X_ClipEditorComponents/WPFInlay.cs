/*
 * Copies the frames of a BraverenInlay's native window into its WPF image. Loaded subscribes to
 * the per-frame rendering event and Unloaded removes the subscription, so calls to the two must
 * balance. On each pass, while bEnable is set, the current sample for the inlay's window handle is
 * fetched. A Direct3D surface is shown through a D3DImage, and a memory buffer is copied row by
 * row into an IopBitmap. The sample is released afterwards.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The WPF side of a BraverenInlay: shows the frames of the inlay's window in its image. While
    /// loaded and enabled it takes the current frame on every rendering pass; a frame in memory
    /// is copied into an interop bitmap, a Direct3D surface is shown through a D3DImage.
    /// </summary>
    internal class WPFInlay
    {
        public BraverenInlay mBraverenInlay;
        public bool bEnable;

        private IopBitmap _bitmap;
        private D3DImage _d3dImage;

        /// <summary>
        /// Shows an empty (black) frame of the inlay's original size.
        /// </summary>
        public void InitIopBitmap()
        {
            Size size = mBraverenInlay.OriginalSize;
            SetBitmap((int)size.Width, (int)size.Height);
        }

        private void SetBitmap(int width, int height)
        {
            if (_bitmap != null)
                _bitmap.Dispose();
            // The old bitmap is disposed before it is replaced. A new one is made only on the
            // first frame or when the frame size changes.
            _bitmap = new IopBitmap(width, height, false);
            mBraverenInlay.mWPFImage.Source = _bitmap.IoBitmap;
        }

        public void UpdateIopBitmap(InlaySample sample)
        {
            if (!bEnable || sample.Buffer == IntPtr.Zero)
                return;
            if (_bitmap == null || _bitmap.Width != sample.Width || _bitmap.Height != sample.Height)
                SetBitmap(sample.Width, sample.Height);
            // Each row copies the smaller of the two strides, so different row padding cannot
            // overrun either buffer. For example, strides of 7680 and 7696 copy 7680 bytes per
            // row.
            int rowLength = Math.Min(sample.Stride, _bitmap.Stride);
            byte[] row = new byte[rowLength];
            for (int y = 0; y < sample.Height; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(sample.Buffer + y * sample.Stride, row, 0, rowLength);
                System.Runtime.InteropServices.Marshal.Copy(row, 0, _bitmap.RawData + y * _bitmap.Stride, rowLength);
            }
            // Invalidate tells WPF that the pixels written through RawData changed, so the image
            // redraws.
            _bitmap.IoBitmap.Invalidate();
            mBraverenInlay.mWPFImage.Source = _bitmap.IoBitmap;
        }

        public void UpdateD3DImage(InlaySample sample)
        {
            if (!bEnable || sample.Surface == IntPtr.Zero)
                return;
            if (_d3dImage == null)
                _d3dImage = new D3DImage();
            // The back buffer may only be changed while the image is locked. The dirty rectangle
            // covers the whole surface, so every frame repaints fully.
            _d3dImage.Lock();
            _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, sample.Surface);
            _d3dImage.AddDirtyRect(new Int32Rect(0, 0, _d3dImage.PixelWidth, _d3dImage.PixelHeight));
            _d3dImage.Unlock();
            mBraverenInlay.mWPFImage.Source = _d3dImage;
        }

        public void Loaded()
        {
            CompositionTarget.Rendering += OnRendering;
        }

        public void Unloaded()
        {
            CompositionTarget.Rendering -= OnRendering;
        }

        private void OnRendering(object sender, EventArgs e)
        {
            if (!bEnable)
                return;
            InlaySample sample = InlayConnector.GetCurrentMediaSample(mBraverenInlay.hWnd);
            if (sample == null)
                return;
            switch (sample.GetType())
            {
                case InlaySample.BufferType.BufferTypeMode1:
                    UpdateD3DImage(sample);
                    break;
                case InlaySample.BufferType.BufferTypeMode2:
                    UpdateIopBitmap(sample);
                    break;
            }
            // Release runs after either path, and also when the type matches neither case. It is
            // skipped only when no sample came back.
            sample.Release();
        }
    }
}
