namespace Braveren.AppFramework.WPF
{
    using System.Collections.Specialized;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Provides a wrapper around the WPF Clipboard class that ensures that no exceptions are thrown from Clipboard operations
    /// when the clipboard is otherwise in use.
    /// </summary>
    /// <remarks>
    /// In all methods, COMExceptions are caught, any error is written to DebugLog and the method behaves like there are no data on the clipboard.
    /// </remarks>
    public static class ClipboardWrapper
    {
        /// <summary>
        /// Clears all data from the System.Windows.Clipboard.
        /// </summary>
        public  static void Clear()
        {
            // Only COMException is caught, so the clipboard being held by another process is
            // logged and swallowed, while argument errors from the framework still reach the
            // caller.
            try
            {
                Clipboard.Clear();
            }
            catch (COMException ex)
            {
                // A failed clear is only traced, so callers cannot tell whether the clipboard was
                // actually emptied.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Returns a System.Boolean value that indicates whether an audio object is contained
        /// within the System.Windows.Clipboard.
        /// </summary>
        /// <returns>
        /// true if an audio object is contained within the Clipboard; otherwise false.
        /// </returns>
        public static bool ContainsAudio()
        {
            try
            {
                return Clipboard.ContainsAudio();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // A busy clipboard reports false, the same answer as an empty one, so callers
                // cannot tell the two apart.
                return false;
            }
        }

        /// <summary>
        /// Determines whether any data in the specified format is currently contained within
        /// the System.Windows.Clipboard.
        /// </summary>
        /// <param name="format">
        /// The format of the data.
        /// </param>
        /// <returns>
        /// true if data object is available in the requested format; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// format is null, System.String.Empty, or begins with a space, tab, carriage return,
        /// or line feed.
        /// </exception>
        public static bool ContainsData(string format)
        {
            try
            {
                // An invalid format string still throws ArgumentException, because only
                // COMException is caught here.
                return Clipboard.ContainsData(format);
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // On a clipboard access failure this returns false, as if no data of this format
                // were present.
                return false;
            }
        }

        /// <summary>
        /// Determines whether the System.Windows.Clipboard contains a value of type System.Collections.Specialized.StringCollection.
        /// </summary>
        /// <returns>
        /// true if a file-drop list is available in the clipboard; otherwise false.
        /// </returns>
        public static bool ContainsFileDropList()
        {
            try
            {
                return Clipboard.ContainsFileDropList();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // A busy clipboard is reported as holding no file-drop list.
                return false;
            }
        }

        /// <summary>
        /// Determines whether an image is contained within the System.Windows.Clipboard.
        /// </summary>
        /// <returns>
        /// true if an System.Windows.Media.Imaging.BitmapSource object is within the Clipboard;
        /// otherwise false.
        /// </returns>
        public static bool ContainsImage()
        {
            try
            {
                return Clipboard.ContainsImage();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // A busy clipboard is reported as holding no image.
                return false;
            }
        }

        /// <summary>
        /// Returns a System.Boolean value that indicates whether a Unicode text string is
        /// contained within the System.Windows.Clipboard.
        /// </summary>
        /// <returns>
        /// true if a text string is contained within the Clipboard; otherwise false.
        /// </returns>
        public static bool ContainsText()
        {
            try
            {
                return Clipboard.ContainsText();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // A busy clipboard is reported as holding no text.
                return false;
            }
        }

        /// <summary>
        /// Returns a System.Boolean value that indicates whether a text string in a specified
        /// format is contained within the System.Windows.Clipboard.
        /// </summary>
        /// <param name="format">
        /// The format of the text string to look for.
        /// </param>
        /// <returns>
        /// true if a text string exists in the specified format; otherwise false.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// format is not one of the System.Windows.TextDataFormat enumeration values
        /// </exception>
        public static bool ContainsText(TextDataFormat format)
        {
            try
            {
                return Clipboard.ContainsText(format);
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // A busy clipboard gives false here; an undefined enumeration value is not caught
                // and still throws.
                return false;
            }
        }

        /// <summary>
        /// Gets a System.IO.Stream object that contains audio data.
        /// </summary>
        /// <returns>
        /// A System.IO.Stream object containing the audio data, or null if no audio data
        /// is present on the clipboard.
        /// </returns>
        public static Stream GetAudioStream()
        {
            try
            {
                return Clipboard.GetAudioStream();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // Null means either no audio or a failed clipboard access; callers must treat both
                // the same way.
                return null;
            }
        }

        /// <summary>
        /// Gets the data of the specified data format from the System.Windows.Clipboard.
        /// </summary>
        /// <param name="format">
        /// The requested format of the data.
        /// </param>
        /// <returns>
        /// The data object, or null if no data object that succeeds the supplied filter is
        /// available in the requested format.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// format is null, System.String.Empty, or begins with a space, tab, carriage return,
        /// or line feed.
        /// </exception>
        public static object GetData(string format)
        {
            try
            { 
                // An invalid format string is not caught here, so it propagates to the caller.
                return Clipboard.GetData(format);
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // Null covers both the case of no data in this format and a failed clipboard
                // access.
                return null;
            }
        }

        /// <summary>
        /// Gets the data that is currently on the System.Windows.Clipboard.
        /// </summary>
        /// <returns>
        /// The data that was placed on the System.Windows.Clipboard, or null if there is no
        /// data.
        /// </returns>
        public static IDataObject GetDataObject()
        {
            try
            {
                return Clipboard.GetDataObject();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // Null is returned when the clipboard could not be opened, so callers must
                // null-check before reading formats.
                return null;
            }
        }

        /// <summary>
        /// Gets the file-drop list on the System.Windows.Clipboard.
        /// </summary>
        /// <returns>
        /// A list of files currently on the System.Windows.Clipboard, or null if there are
        /// no files on the System.Windows.Clipboard.
        /// </returns>
        public static StringCollection GetFileDropList()
        {
            try
            {
                return Clipboard.GetFileDropList();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // Null here has two causes, no files on the clipboard or a failed clipboard
                // access.
                return null;
            }
        }

        /// <summary>
        /// Gets a System.Windows.Media.Imaging.BitmapSource object from the System.Windows.Clipboard.
        /// </summary>
        /// <returns>
        /// A System.Windows.Media.Imaging.BitmapSource object containing the image from the
        /// System.Windows.Clipboard, or null if there is no image on the System.Windows.Clipboard.
        /// </returns>
        public static BitmapSource GetImage()
        {
            try
            {
                return Clipboard.GetImage();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // Null here has two causes, no image on the clipboard or a failed clipboard
                // access.
                return null;
            }
        }

        /// <summary>
        /// Gets a text string from the System.Windows.Clipboard.
        /// </summary>
        /// <returns>
        /// The text that was placed on the System.Windows.Clipboard, or null if no text string
        /// is available in the System.Windows.Clipboard.
        /// </returns>
        public static string GetText()
        {
            try
            {
                return Clipboard.GetText();
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // Null signals a failed clipboard access, not only the absence of text.
                return null;
            }
        }

        /// <summary>
        /// Gets a text string of the specified format from the Clipboard.
        /// </summary>
        /// <param name="format">
        /// The format of the text.
        /// </param>
        /// <returns>
        /// The text that was placed on the System.Windows.Clipboard in the specified format,
        /// or null if no string is available in the System.Windows.Clipboard in that format.
        /// </returns>
        public static string GetText(TextDataFormat format)
        {
            try
            {
                return Clipboard.GetText(format);
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // Null signals a failed clipboard access, not only the absence of text in this
                // format.
                return null;
            }
        }

        /// <summary>
        /// Returns a System.Boolean value that indicates whether a data object on the System.Windows.Clipboard
        /// is current.
        /// </summary>
        /// <param name="data">
        /// An System.Windows.IDataObject object to compare to the System.Windows.IDataObject
        /// on the System.Windows.Clipboard.
        /// </param>
        /// <returns>
        /// true if the data in the System.Windows.Clipboard is same as the data in the System.Windows.IDataObject
        /// object;otherwise false. If there is nothing on the System.Windows.Clipboard with
        /// the same instance, System.Windows.Clipboard.GetDataObject() is checked to see
        /// if the data is current.
        /// </returns>
        public static bool IsCurrent(IDataObject data)
        {
            try
            {
                return Clipboard.IsCurrent(data);
            }
            catch (COMException ex)
            {
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
                // If the clipboard cannot be read, the data object is treated as no longer
                // current.
                return false;
            }
        }

        /// <summary>
        /// Places audio data on the System.Windows.Clipboard.
        /// </summary>
        /// <param name="audioBytes">
        /// An array of bytes that contains the audio data.
        /// </param>
        public static void SetAudio(byte[] audioBytes)
        {
            try
            {
                Clipboard.SetAudio(audioBytes);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the audio may silently not reach the
                // clipboard.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Places audio data on the System.Windows.Clipboard.
        /// </summary>
        /// <param name="audioStream">
        /// A System.IO.Stream object that contains the audio data.
        /// </param>
        public static void SetAudio(Stream audioStream)
        {
            try
            {
                Clipboard.SetAudio(audioStream);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the audio may silently not reach the
                // clipboard.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Places data on the System.Windows.Clipboard in the specified format.
        /// </summary>
        /// <param name="format">
        /// A string that specifies the data format.
        /// </param>
        /// <param name="data">
        /// The data object to set on the System.Windows.Clipboard.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// format is null, System.String.Empty, or begins with a space, tab, carriage return,
        /// or line feed. -or- data is a System.Windows.Forms.IDataObject or another interface
        /// that derives from System.Windows.Forms.IDataObject.
        /// </exception>
        public static void SetData(string format, object data)
        {
            try
            {
                // Only COMException is swallowed; an invalid format or an unsupported data
                // argument still throws to the caller.
                Clipboard.SetData(format, data);
            }
            catch (COMException ex)
            {
                // The data may silently fail to be placed on the clipboard; nothing but the trace
                // records it.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Places nonpersistent data on the System.Windows.Clipboard.
        /// </summary>
        /// <param name="data">
        /// The data to store on the System.Windows.Clipboard.
        /// </param>
        public static void SetDataObject(object data)
        {
            try
            {
                Clipboard.SetDataObject(data);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the clipboard keeps whatever it held before.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Places possibly persistent data on the System.Windows.Clipboard.
        /// </summary>
        /// <param name="data">
        /// The data to store on the System.Windows.Clipboard.
        /// </param>
        /// <param name="copy">
        /// true to promote the data to the SystemClipboard; otherwise false.
        /// </param>
        public static void SetDataObject(object data, bool copy)
        {
            try
            {
                // With copy set to true the data is meant to stay on the clipboard after the
                // application exits; a busy clipboard still only logs.
                Clipboard.SetDataObject(data, copy);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the clipboard keeps whatever it held before.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Sets a list of files in System.Windows.Clipboard.
        /// </summary>
        /// <param name="fileDropList">
        /// A list of files to be set in the System.Windows.Clipboard.
        /// </param>
        public static void SetFileDropList(StringCollection fileDropList)
        {
            try
            {
                Clipboard.SetFileDropList(fileDropList);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the file list may silently not reach the
                // clipboard.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Places an image on the System.Windows.Clipboard.
        /// </summary>
        /// <param name="image">
        /// A System.Windows.Media.Imaging.BitmapSource object that contains the image to
        /// place on the clipboard.
        /// </param>
        public static void SetImage(BitmapSource image)
        {
            try
            {
                Clipboard.SetImage(image);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the image may silently not reach the
                // clipboard.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Places text data in the Unicode format on the System.Windows.Clipboard.
        /// </summary>
        /// <param name="text">
        /// A text string to place on the clipboard.
        /// </param>
        public static void SetText(string text)
        {
            try
            {
                Clipboard.SetText(text);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the text may silently not reach the clipboard.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Places text data in the specified format on the System.Windows.Clipboard.
        /// </summary>
        /// <param name="text">
        /// A text string to place on the clipboard.
        /// </param>
        /// <param name="format">
        /// One of the enumeration values that specifies the format.
        /// </param>
        public static void SetText(string text, TextDataFormat format)
        {
            try
            {
                Clipboard.SetText(text, format);
            }
            catch (COMException ex)
            {
                // A failed write is only traced, so the text may silently not reach the clipboard.
                DebugLog.Trace(DebugUser.Af.Default.Error, "Exception while accessing the Clipboard: {0}\n", ex.Message);
            }
        }
    }
}
