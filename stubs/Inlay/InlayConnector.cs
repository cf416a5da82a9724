// Stand-in for the engine's native inlay connector, which is outside this code: the link through
// which the engine's players hand their video frames to the inlays (the video windows) of the
// program. No player of the engine delivers frames here, so no window ever has a current frame
// or buffer, and the inlays' window settings are kept by none.
using System;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// A video frame the connector hands out; it is released after use.
    /// </summary>
    public class InlaySample
    {
        public enum BufferType
        {
            BufferTypeInvalid,
            BufferTypeMode1,    // a Direct3D surface
            BufferTypeMode2,    // pixels in memory
            BufferTypeMode3     // shown by the native window only
        }

        private readonly BufferType _type;

        public InlaySample(BufferType type, int width, int height, int stride, IntPtr buffer, IntPtr surface)
        {
            _type = type;
            Width = width;
            Height = height;
            Stride = stride;
            Buffer = buffer;
            Surface = surface;
        }

        public new BufferType GetType()
        {
            return _type;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public IntPtr Buffer { get; private set; }
        public IntPtr Surface { get; private set; }

        /// <summary>
        /// Draws the frame into its window.
        /// </summary>
        public void Refresh(bool fast, bool wait)
        {
        }

        public void Release()
        {
        }
    }

    /// <summary>
    /// The window settings (DX9 copy, native display, display mode, master window) are for the
    /// engine's players, which deliver no frames here: the connector takes them and keeps none.
    /// </summary>
    public static class InlayConnector
    {
        public static void UpdateHandles(IntPtr oldHWnd, IntPtr newHWnd)
        {
        }

        public static void SetCopyToDX9(IntPtr hWnd, bool copyToDX9)
        {
        }

        public static void SetDisplayHWND(IntPtr hWnd, bool displayHWND)
        {
        }

        public static void SetDisplayMode(IntPtr hWnd, Braveren.TaltaNia.PlaybackDisplayMode mode)
        {
        }

        public static void UpdateMasterObject(IntPtr hWnd, IntPtr masterHWnd)
        {
        }

        /// <summary>
        /// Drops the frames queued for the window; none are.
        /// </summary>
        public static void ClearQueues(IntPtr hWnd)
        {
        }

        public static InlaySample GetCurrentMediaSample(IntPtr hWnd)
        {
            return null;
        }

        public static InlaySample.BufferType GetCurrentBufferType(IntPtr hWnd)
        {
            return InlaySample.BufferType.BufferTypeInvalid;
        }

        /// <summary>
        /// The aspect ratio of the window's current frame; 0 while it is not known.
        /// </summary>
        public static double GetCurrentBufferAspect(IntPtr hWnd)
        {
            return 0.0;
        }
    }
}
