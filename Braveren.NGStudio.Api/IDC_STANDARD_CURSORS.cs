/*
 * Numeric identifiers of the standard Win32 system cursors, carrying the same IDC_ values that
 * LoadCursor accepts.
 */
namespace Braveren.NGStudio.Api
{
    public enum IDC_STANDARD_CURSORS
    {
        IDC_ARROW = 32512,
        IDC_IBEAM = 32513,
        IDC_WAIT = 32514,
        IDC_CROSS = 32515,
        IDC_UPARROW = 32516,
        /// <summary>
        /// The numbers jump from 32516 to 32640, so the members are not contiguous.
        /// </summary>
        IDC_SIZE = 32640,
        IDC_ICON = 32641,
        IDC_SIZENWSE = 32642,
        IDC_SIZENESW = 32643,
        IDC_SIZEWE = 32644,
        IDC_SIZENS = 32645,
        IDC_SIZEALL = 32646,
        /// <summary>
        /// IDC_NO is 32648; 32647 and 32649 have no member.
        /// </summary>
        IDC_NO = 32648,
        IDC_APPSTARTING = 32650,
        IDC_HELP = 32651
    }
}
