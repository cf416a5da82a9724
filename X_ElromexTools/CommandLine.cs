/*
 * Reads the process command line once and exposes the automation and init switches as read-only
 * flags, plus the menu and library tab widths for fixed-size UI mode. All parsing runs in the
 * static constructor, so every value is settled before the first property read and does not change
 * afterwards.
 */
using System;

namespace Braveren.NGStudio.ElromexTools
{
    public static class CommandLine
    {
        #region Fields

        static readonly string AutomationSwitch = "-automation";
        static bool _UIAutomation = false;

        static readonly string FixedSizeUISwitch = "-fixedsizeui";
        static bool _fixedSizeUI = false;
        /// <summary>
        /// Defaults for the five main menu entries; a width list on -fixedsizeui overwrites them in
        /// place, by position.
        /// </summary>
        static int[] _fixedMainMenuEntryWidths = new int[] { 80, 100, 100, 100, 50 };
        static int _fixedLibraryTabWidth = 180;

        static readonly string InitModeSwitch = "-init";
        static bool _initMode = false;

        #endregion

        #region Properties

        public static bool UIAutomation
        {
            get { return _UIAutomation; }
        }

        public static bool FixedSizeUI
        {
            get { return _fixedSizeUI; }
        }

        public static int[] FixedMainMenuEntryWidths
        {
            get { return _fixedMainMenuEntryWidths; }
        }

        public static int FixedLibraryTabWidth
        {
            get { return _fixedLibraryTabWidth; }
        }

        public static bool InitMode
        {
            get { return _initMode; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Every argument, including the program path, is lowercased and compared; -automation and
        /// -init must match exactly, while -fixedsizeui is matched as a prefix and may carry a
        /// ':'-separated width list.
        /// </summary>
        static CommandLine()
        {
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                string lowerArg = arg.ToLower();

                if (lowerArg == AutomationSwitch)
                {
                    _UIAutomation = true;
                }
                else if (lowerArg == InitModeSwitch)
                {
                    _initMode = true;
                }
                else if (lowerArg.StartsWith(FixedSizeUISwitch, StringComparison.OrdinalIgnoreCase))
                {
                    _fixedSizeUI = true;

                    // Optional list of widths: main menu entries first, then the library tab
                    int colon = lowerArg.IndexOf(":");
                    if (colon != -1)
                    {
                        // Example: -FixedSizeUI:90,120,,100,60,200 splits into six entries; the
                        // first five fill the menu widths, the empty third entry fails TryParse
                        // and keeps its default of 100, and the sixth sets the tab width to 200.
                        string[] widths = lowerArg.Remove(0, colon + 1).Split(new char[] { ',' });

                        int index = 0;
                        for (; index < widths.Length && index < _fixedMainMenuEntryWidths.Length; index++)
                        {
                            int width;
                            if (int.TryParse(widths[index], out width))
                                _fixedMainMenuEntryWidths[index] = width;
                        }

                        // Only the entry right after the menu widths is used as the tab width.
                        // With five or fewer entries the tab width stays at 180, and any entries
                        // past the sixth are ignored.
                        if (index < widths.Length)
                        {
                            int tabWidth;
                            if (int.TryParse(widths[index], out tabWidth))
                                _fixedLibraryTabWidth = tabWidth;
                            index++;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
