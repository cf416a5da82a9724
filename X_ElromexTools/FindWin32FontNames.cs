using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Globalization;

using Braveren.AppFramework;
namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// FindWin32FontNames finds all the Win32 font family Names currently installed in the OS and contructs a dictionary
    /// mapping WPF font family names to the associated Win32 font family name.  This is needed because WPF may report
    /// font family names in a sligltly different way than the Win32 names.
    /// Clients need to call FindFontNames() before any calls to GetWin32FontName() or IsValidWin32FontName()
    /// getting the font names can require several seconds so they are found later via an async function call
    /// see descriptions of class methods for more detail
    /// </summary>
	public sealed class FindWin32FontNames : IFindWin32FontNames
	{
		public static FindWin32FontNames Instance { get{return _instance;}}

        private FindWin32FontNames()
        {}

		/// <summary>
		/// Clears the map first so HasFontNames turns false at once; StopThread then sets _quit, so
		/// FindFontNames cannot start a new scan afterwards.
		/// </summary>
		internal void Shutdown()
		{
			_fontNameMap = null;
			StopThread();
		}

        public string Description
        {
            get { return "Find Win32 Font Names"; }
        }

        /// <summary>
        /// returns true if font name caching is complete and can be used
        /// </summary>
        public bool HasFontNames
        { get { return (_fontNameMap != null); } }

        /// <summary>
        /// Start up the thread to find install the Win32 font names currently 
        /// installed on this machine
        /// </summary>
        public void FindFontNames()
        {
            StartThread();
        }
		/// <summary>
		/// Get the Win32 font name associated with the given WPF font family name
		/// </summary>
        public string GetWin32FontName(string wpfFontName)
        {
            if (wpfFontName == null)
            {
                return null;
            }

            // Copied to a local so a concurrent swap or clear cannot change the map between the
            // null check and the lookup.
            Dictionary<string, string> fontMap = _fontNameMap;   // read the volatile volatile field
            string win32FontName = null;
            if (fontMap != null)
            {
                if (fontMap.TryGetValue(wpfFontName, out win32FontName))
                {
                    return win32FontName;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks whether the given name is one of the cached Win32 font family names
        /// </summary>
        public bool IsValidWin32FontName(string win32FontName)
        {
            if (win32FontName == null)
            {
                return false;
            }

            Dictionary<string, string> fontMap = _fontNameMap;   // read the volatile volatile field
            if (fontMap != null)
            {
                // ContainsValue is a linear scan over all mapped fonts.
                return fontMap.ContainsValue(win32FontName);
            }
            
            return false;
        }

        private string _defaultFontFamily = "";

        /// <summary>
        /// Returns a font family name that is guaranteed to be supported by WPF and to be installed in Win32
        /// </summary>
        public string DefaultFontFamily
        {
            get
            {
                // The result is cached after the first call; note that the failure path also
                // caches, so it is not retried.
                string fontFamilyName = _defaultFontFamily;
                if (fontFamilyName != "")
                {
                    return fontFamilyName;
                }
                // First look up Times New Roman
                string desiredFontFamilyName = "Times New Roman";
                string win32ResName = GetWin32FontName(desiredFontFamilyName);
                if (win32ResName != null)
                {
                    _defaultFontFamily = win32ResName;
                    return win32ResName;
                }

                // Nope, can't find Times New Roman, see if it is available in WPF fonts.
                // If it isn't in Win32, but is in WPF then use it.

                ICollection<FontFamily> fontCollection = Fonts.SystemFontFamilies;
                if (fontCollection != null)
                {
                    FontFamily fontFamily = new FontFamily(desiredFontFamilyName);
                    if (fontCollection.Contains(fontFamily))
                    {
                        ResDebug.wPrintf(RD.User, RD.Info, "DefaultFontFamily - Found in WPF collection.\n");
                        _defaultFontFamily = desiredFontFamilyName;
                        return desiredFontFamilyName;
                    }
                }

                // could not find Times New Roman so just grab the first font that
                // has a usable typeface
                string firstFontFamilyName = FindDefaultFont();
                if (!string.IsNullOrEmpty(firstFontFamilyName))
                {
                    ResDebug.wPrintf(RD.User, RD.Info, "DefaultFontFamily - Found first available font.\n");
                    _defaultFontFamily = firstFontFamilyName;
                    return firstFontFamilyName;
                }

                ResDebug.wPrintf(RD.User, RD.Error, "DefaultFontFamily - Failed.\n");
                _defaultFontFamily = desiredFontFamilyName;
                return desiredFontFamilyName;
            }
        }

        /// <summary>
        /// Function that clients of this class can hook to learn when fonts have been added to the dictionary
        /// </summary>
        public event EventHandler<EventArgs> FontNamesReady;

        /// <summary>
        /// Event hander that fires the fonts added event on the UI thread
        /// </summary>
        /// <param name="e"></param>
        private void OnFontNamesReady(EventArgs e)
        {
            EventHandler<EventArgs> fontNamesReady = FontNamesReady;
            if (fontNamesReady == null)
                return;
            // Handlers always run on the UI thread; off-thread calls are queued at Background
            // priority and so arrive after pending UI work.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // We are on the dispatch thread.  Just raise event.
                fontNamesReady(this, e);
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(
                (Action) (() => { fontNamesReady(this, e); }),
                DispatcherPriority.Background);
        }

        #region Thread methods

        private void StartThread()
        {
            // Once the map exists, callers get the ready event again straight away instead of a
            // new scan.
            if(HasFontNames)
            {
                OnFontNamesReady(new EventArgs());
                return;
            }
            lock (this)
            {
                // At most one scan at a time, and none after shutdown or after a scan finished,
                // since the worker sets _quit on exit.
                if (_findFontNameThread != null || _quit)
                {
                    return;
                }

                _findFontNameThread = new Thread(FindFontNameThreadFunc);
                _findFontNameThread.Name = "FindFontNameThreadFunc";
                _findFontNameThread.Priority = ThreadPriority.Lowest;
                _findFontNameThread.IsBackground = true;
                _findFontNameThread.Start();
            }
        }

        private void StopThread()
        {
            // Read before the lock; if the worker already ended it is null and nothing is waited
            // on.
            Thread fontNameThread = _findFontNameThread;
            lock (this)
            {
                if (fontNameThread == null || _quit)
                {
                    return;
                }
                
                _quit = true;
            }
            // Waits up to 5 seconds for the scan to see _quit; only then is the thread aborted.
            if (fontNameThread.Join(5000)) // wait for thread.
                return;
            ResDebug.wPrintf(RD.User, RD.Error, "ERROR: FindFontNameThread still alive.\n");
            try
            {
                fontNameThread.Abort();
            }
            catch (ThreadStateException)
            { }
            _findFontNameThread = null;
        }


        /// <summary>
        /// Thread function that creates a dictionary from the WPF font families to the win32 names installed
        /// on the local machine
        /// </summary>
        private void FindFontNameThreadFunc()
        {
            ResDebug.wPrintf(RD.User, RD.Info, "FindFontNameThreadFunc(). Started\n");
            try
            {
                InitFontNameMap();
            }
            catch (ThreadAbortException)
            {
                ResDebug.wPrintf(RD.User, RD.Info, "FindFontNameThreadFunc(). Aborted.\n");
            }

            ResDebug.wPrintf(RD.User, RD.Info, "FindFontNameThreadFunc(). Ended\n");
            lock (this)
            {
                _findFontNameThread = null;
                // Setting _quit here also blocks any later StartThread from rescanning.
                _quit = true; // won't swap font maps after app shut down
            }
        }

        #endregion

        #region private helper functions

        /// <summary>
        /// Must be called from the async fontThread since it converts the fontCollection builtin to WPF
        /// to the font collection installed in Win32
        /// it checks the font collection installed in Win 32
        /// which can take seconds
        /// </summary>
        private void InitFontNameMap()
        {
            // Relies on _findFontNameThread having been set before Start, which StartThread does
            // under its lock.
            Thread fontThread = _findFontNameThread;
            if (Thread.CurrentThread.ManagedThreadId != fontThread.ManagedThreadId)
            {
                throw new InvalidOperationException("Only call this function from the Font thread!");
            }
            // Wpf has its own set of font names as quoted by the WPF .net builtin fonts but 
            // the ResMgr.dll uses the Win32 API font names
            // grab the win32 names here
            Dictionary<string, string> fontNameMap = new Dictionary<string, string>();
            // Scanning can take seconds; _quit is polled per family so shutdown is honoured
            // between fonts.
            foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
            {
                if (_quit)
                    return;
                try
                {
                    // Don't use LINQ, this way allows break if just get a tyeface with a resource.
                    ICollection<Typeface> typeFaces = fontFamily.GetTypefaces();
                    foreach (Typeface typeFace in typeFaces)
                    {
                        string desiredSource = typeFace.FontFamily.Source;
                        GlyphTypeface glyphResource;
                        string win32Name = null;
                        if (typeFace.TryGetGlyphTypeface(out glyphResource))
                        {
                            win32Name = LookupWin32Name(glyphResource.Win32FamilyNames);
                            if (win32Name == null)
                            {
                                ResDebug.wPrintf(RD.User, RD.Error, "InitFontNameMap(). FAILED to get Win32 Font name for " + fontFamily.Source + " using WPF as default Win32 font name\n");
                                win32Name = fontFamily.Source;
                            }
                            // One entry per WPF family, taken from its first typeface with a glyph
                            // resource; if the Win32 name cannot be read the WPF name maps to
                            // itself.
                            fontNameMap.Add(fontFamily.Source, win32Name);
                            ResDebug.wPrintf(RD.User, RD.Info, "InitFontNameMap(). Added font to map. WPF Name:" + fontFamily.Source + " Win32 Name:" + win32Name + " Typeface Family Name:" + desiredSource + "\n");
                            // Stops at the first usable typeface; later typefaces of the family
                            // are not examined.
                            break;  // get next font family
                        }
                    }
                }
                catch (Exception e) // Currently, WPF can assert / throw an invalid font
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "InitFontNameMap(): Invalid font: " + fontFamily.Source + " Exception: " + e.ToString() + "\n");
                }
            }
            // After shutdown the new map is discarded so Shutdown's cleared state is not
            // overwritten.
            if (_quit)
                return; // just closed
            _fontNameMap = fontNameMap;    // update the volatile field variable

            OnFontNamesReady(new EventArgs()); // tell the world we have the fonts!
        }

        /// <summary>
        /// returns the Win32 name of the first installed font family that has a usable typeface,
        /// or an empty string if there is none
        /// </summary>
        private string FindDefaultFont()
        {
            foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
            {
                try
                {
                    // Don't use LINQ, this way allows break if just get a tyeface with a resource.
                    ICollection<Typeface> typeFaces = fontFamily.GetTypefaces();
                    foreach (Typeface typeFace in typeFaces)
                    {
                        string desiredSource = typeFace.FontFamily.Source;
                        GlyphTypeface glyphResource;
                        string win32Name = null;
                        if (typeFace.TryGetGlyphTypeface(out glyphResource))
                        {
                            win32Name = LookupWin32Name(glyphResource.Win32FamilyNames);
                            if (win32Name == null)
                            {
                                ResDebug.wPrintf(RD.User, RD.Error, "FindDefaultFont(). FAILED to get Win32 Font name for " + fontFamily.Source + " using WPF as default Win32 font name\n");
                                win32Name = fontFamily.Source;
                            }
                            ResDebug.wPrintf(RD.User, RD.Info, "FindDefaultFont() WPF Name: " + fontFamily.Source + "Win32 Name: " + win32Name + "\n");
                            return win32Name; // default font
                        }
                    }
                }
                catch 
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "FindDefaultFont() - invalid font: " + fontFamily.Source + "\n"); 
                    continue;
                }
            }
            ResDebug.wPrintf(RD.User, RD.Error, "FindDefaultFont() FAILED\n"); 
            return "";
        }

        /// <summary>
        /// returns the font name that should be used from this string dictionary
        /// uses CurrentUICulture, or InstalledUICulture, or first culture name in dictionary as fallbacks
        /// </summary>
        private string LookupWin32Name(IDictionary<CultureInfo, string> nameDictionary)
        {
            if (nameDictionary == null)
            {
                return null;
            }

            string result;
            // Lookup order: current UI culture, then installed UI culture, then whichever entry
            // the dictionary enumerates first.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (culture != null && nameDictionary.TryGetValue(culture, out result))
            {
                return result;
            }
            culture = CultureInfo.InstalledUICulture;
            if (culture != null && nameDictionary.TryGetValue(culture, out result))
            {
                return result;
            }
            foreach (KeyValuePair<CultureInfo, string> entry in nameDictionary)
            {
                culture = entry.Key;
                if (nameDictionary.TryGetValue(culture, out result))
                {
                    return result;
                }
            }
            return null;
        }

        #endregion

        #region private vars

        private volatile Dictionary<string, string> _fontNameMap;
        private Thread _findFontNameThread;
        private volatile bool _quit;

        private static readonly FindWin32FontNames _instance = new FindWin32FontNames();

        #endregion


    }
}
