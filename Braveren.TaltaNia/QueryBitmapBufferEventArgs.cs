using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The handler provides a native buffer for the described bitmap; IntPtr.Zero means none was
    /// given.
    /// </summary>
    public class QueryBitmapBufferEventArgs : EventArgs
    {
        private BitmapData _bitmapData;
        private IntPtr _bitmapBuffer;

        public QueryBitmapBufferEventArgs(BitmapData bitmapData)
        {
            _bitmapData = bitmapData;
            _bitmapBuffer = IntPtr.Zero;
        }

        //
        // Properties, read-only
        //
        public BitmapData BitmapData
        {
            get { return _bitmapData; }
        }

        //
        // Properties, read-write
        //

        /// <summary>
        /// If we got a bitmap buffer then store the value.
        /// </summary>
        public IntPtr BitmapBuffer
        {
            get { return _bitmapBuffer; }
            set { _bitmapBuffer = value; }
        }
    }
}
