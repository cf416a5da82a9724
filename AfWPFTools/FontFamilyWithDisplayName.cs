using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A font family that carries the name to show for it (the Win32 name of the font).
    /// </summary>
    public class FontFamilyWithDisplayName : FontFamily
    {
        public FontFamilyWithDisplayName(string familyName)
            : base(familyName)
        {
            DisplayName = familyName;
        }

        public string DisplayName { get; set; }
    }
}
