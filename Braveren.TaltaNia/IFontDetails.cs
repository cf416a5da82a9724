using System.Drawing;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The values describe the selection.
    /// </summary>
    public interface IFontDetails
    {
        /// <summary>
        /// Check the mixed-selection flags before trusting these values.
        /// </summary>
        string FontFamily { get; }
        /// <summary>
        /// Point size.
        /// </summary>
        int PointsHeight { get; }
        /// <summary>
        /// Style flag.
        /// </summary>
        bool IsBold { get; }
        /// <summary>
        /// Style flag.
        /// </summary>
        bool IsItalic { get; }
        /// <summary>
        /// Style flag.
        /// </summary>
        bool IsUnderline { get; }
        /// <summary>
        /// Style flag.
        /// </summary>
        bool IsStrikeThrough { get; }
        
    
        // tells you if there's a mixed selection of different styles in the same paragraph. Where you can access the parameters above right away
        bool DoesSelectionInludeOtherFontFamilies { get; }
        /// <summary>
        /// True when the sizes in the selection differ.
        /// </summary>
        bool DoesSelectionIncludeOtherFontSizes { get; }
        /// <summary>
        /// True when bold differs within the selection.
        /// </summary>
        bool DoesSelectionIncludeOtherFontBolds { get; }
        /// <summary>
        /// True when underline differs within the selection.
        /// </summary>
        bool DoesSelectionIncludeOtherFontUnderlines { get; }
        /// <summary>
        /// True when italic differs within the selection.
        /// </summary>
        bool DoesSelectionIncludeOtherFontItalics { get; }
    }
}
