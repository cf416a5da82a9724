/*
 * Serializable holder of column width settings: library and preview widths default to 0.6 and 0.4,
 * which sum to 1, and the minimum widths start from the two constants.
 */
namespace MovieEditorNS
{
    using System;

    [Serializable]
    public class GridLayoutProfile
    {
        public const double minPreviewColWidthConstant = 200.0;
        public const double minSecondTabColWidthConst = 97.0;
        public double libraryColWidth = .6;
        public double minLibraryColWidth = 350.0;
        public double previewColWidth = .4;
        public double mainTabColWidth = 1.0;

        public double secondTabColWidth = 1.0;

        public double minPreviewColWidth = minPreviewColWidthConstant;
        public double minSecondTabColWidth = minSecondTabColWidthConst;
    }
}
