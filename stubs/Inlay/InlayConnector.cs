// Stand-in for the engine's native inlay connector, which is outside this code: the link through
// which the engine's players hand their video frames to the inlays (the video windows) of the
// program. It keeps what the inlays set per window handle; no player of the engine delivers
// frames here, so no window ever has a current frame or buffer.
using System;
using System.Collections.Generic;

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

    public static class InlayConnector
    {
        private class WindowState
        {
            public bool CopyToDX9;
            public bool DisplayHWND;
            public Braveren.TaltaNia.PlaybackDisplayMode DisplayMode;
            public IntPtr Master;
        }

        private static readonly Dictionary<IntPtr, WindowState> _windows = new Dictionary<IntPtr, WindowState>();

        private static WindowState Get(IntPtr hWnd)
        {
            lock (_windows)
            {
                WindowState state;
                if (!_windows.TryGetValue(hWnd, out state))
                {
                    state = new WindowState();
                    _windows[hWnd] = state;
                }
                return state;
            }
        }

        /// <summary>
        /// A window handle changed: its settings move to the new handle.
        /// </summary>
        public static void UpdateHandles(IntPtr oldHWnd, IntPtr newHWnd)
        {
            lock (_windows)
            {
                WindowState state;
                if (_windows.TryGetValue(oldHWnd, out state))
                {
                    _windows.Remove(oldHWnd);
                    if (newHWnd != IntPtr.Zero)
                        _windows[newHWnd] = state;
                }
            }
        }

        public static void SetCopyToDX9(IntPtr hWnd, bool copyToDX9)
        {
            Get(hWnd).CopyToDX9 = copyToDX9;
        }

        public static void SetDisplayHWND(IntPtr hWnd, bool displayHWND)
        {
            Get(hWnd).DisplayHWND = displayHWND;
        }

        public static void SetDisplayMode(IntPtr hWnd, Braveren.TaltaNia.PlaybackDisplayMode mode)
        {
            Get(hWnd).DisplayMode = mode;
        }

        public static void UpdateMasterObject(IntPtr hWnd, IntPtr masterHWnd)
        {
            Get(hWnd).Master = masterHWnd;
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
