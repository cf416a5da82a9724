using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Maps WPF font family names to the Win32 names of the installed fonts. FindFontNames starts
    /// the (slow) lookup; FontNamesReady tells when HasFontNames turns true.
    /// </summary>
    public interface IFindWin32FontNames : IPublicInterface
    {
        bool HasFontNames { get; }
        void FindFontNames();
        string GetWin32FontName(string wpfFontName);
        bool IsValidWin32FontName(string win32FontName);
        string DefaultFontFamily { get; }
        event EventHandler<EventArgs> FontNamesReady;
    }
}
