/*
 * Draws a single line of text itself from a cached FormattedText. MeasureOverride rebuilds that
 * cache from the current font, brush and alignment properties on every pass. When the text is
 * wider than a finite width constraint, it applies the chosen trimming, clips the reported width
 * to the constraint, sets the read-only IsTrimming flag and can put the full text in the ToolTip.
 * PathEllipsis is handled by CalculatePathTrimming, which swaps in a shortened path string.
 * OnRender fills the background and draws the cache from the top edge, and the property callbacks
 * patch the cache in place between measures.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    public class TextControl : FrameworkElement
    {
        /// <summary>
        /// Built by UpdateFormattedText and possibly replaced by CalculatePathTrimming; OnRender
        /// draws whatever it holds after the latest measure.
        /// </summary>
        private FormattedText m_FormattedText;

        #region Properties

        /// <summary>
        /// FontFamly
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
                    TextElement.FontFamilyProperty.AddOwner(typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            SystemFonts.MessageFontFamily,
                            FrameworkPropertyMetadataOptions.Inherits,
                            new PropertyChangedCallback(OnFontFamilyChanged)));

        /// <summary>
        /// FontSize
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
                    TextElement.FontSizeProperty.AddOwner(typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            SystemFonts.MessageFontSize,
                            FrameworkPropertyMetadataOptions.Inherits,
                            new PropertyChangedCallback(OnFontSizeChanged)));

        /// <summary>
        /// FontStretch
        /// </summary>
        public static readonly DependencyProperty FontStretchProperty =
                    TextElement.FontStretchProperty.AddOwner(typeof(TextControl),
                        new FrameworkPropertyMetadata(TextElement.FontStretchProperty.DefaultMetadata.DefaultValue,
                            FrameworkPropertyMetadataOptions.Inherits,
                            OnFontStretchChanged));

        /// <summary>
        /// FontStyle
        /// </summary>
        public static readonly DependencyProperty FontStyleProperty =
                    TextElement.FontStyleProperty.AddOwner(typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            SystemFonts.MessageFontStyle,
                            FrameworkPropertyMetadataOptions.Inherits,
                            new PropertyChangedCallback(OnFontStyleChanged)));

        /// <summary>
        /// FontWeight
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty =
                    TextElement.FontWeightProperty.AddOwner(typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            SystemFonts.MessageFontWeight,
                            FrameworkPropertyMetadataOptions.Inherits,
                            new PropertyChangedCallback(OnFontWeightChanged)));

        /// <summary>
        /// Foreground
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
                    TextElement.ForegroundProperty.AddOwner(typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            SystemColors.ControlTextBrush,
                            FrameworkPropertyMetadataOptions.Inherits,
                            new PropertyChangedCallback(OnForegroundChanged)));

        /// <summary>
        /// Background
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
                    TextElement.BackgroundProperty.AddOwner(typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            Brushes.Transparent,
                            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// TextProperty
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                    DependencyProperty.Register("Text",
                        typeof(string),
                        typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            null,
                            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                            new PropertyChangedCallback(OnTextChanged)));

        /// <summary>
        /// TextAlignment
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment",
                typeof(TextAlignment),
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                    TextAlignment.Left,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnTextAlignmentChanged)));

        /// <summary>
        /// ExtendedTextTrimming
        /// </summary>
        public static readonly DependencyProperty ExtendedTextTrimmingProperty =
                    DependencyProperty.Register("ExtendedTextTrimming",
                        typeof(ExtendedTextTrimming),
                        typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            ExtendedTextTrimming.None,
                            FrameworkPropertyMetadataOptions.AffectsMeasure |
                            FrameworkPropertyMetadataOptions.AffectsRender,
                            new PropertyChangedCallback(OnExtendedTextTrimmingChanged)));

        /// <summary>
        /// IsTrimming ReadOnly
        /// </summary>
        static readonly DependencyPropertyKey IsTrimmingPropertyKey =
                    DependencyProperty.RegisterReadOnly("IsTrimming",
                        typeof(bool),
                        typeof(TextControl),
                        new FrameworkPropertyMetadata(false));

        /// <summary>
        /// IsTrimming
        /// </summary>
        public static readonly DependencyProperty IsTrimmingProperty = IsTrimmingPropertyKey.DependencyProperty;

        /// <summary>
        /// ShowToolTipOnTrimmedText
        /// </summary>
        public static readonly DependencyProperty ShowToolTipOnTrimmedTextProperty =
                    DependencyProperty.Register("ShowToolTipOnTrimmedText",
                        typeof(bool),
                        typeof(TextControl),
                        new FrameworkPropertyMetadata(
                            true,
                            FrameworkPropertyMetadataOptions.AffectsMeasure));

        #endregion Properties 

        static TextControl()
        {
            // Points the default style key at this type, so a theme or application style keyed by
            // TextControl is looked up for it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextControl), new FrameworkPropertyMetadata(typeof(TextControl)));
        }

        public TextControl()
            : base()
        {
            // With the default Transparent background the whole rectangle is painted, so the mouse
            // can hit anywhere in it and the ToolTip can show.
            this.IsHitTestVisible = true;
            // Builds the cache once so the font callbacks have an object to patch before the first
            // measure; Text is still its default null here and becomes an empty string.
            UpdateFormattedText(Text);
        }

        #region CLR Properties

        /// <summary>
        /// FontFamily
        /// </summary>
        [Bindable(true), Category("Appearance"), Localizability(LocalizationCategory.Font)]
        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// FontSize
        /// </summary>
        [Bindable(true), Category("Appearance"), Localizability(LocalizationCategory.None), TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// FontStretch
        /// </summary>
        [Bindable(true), Category("Appearance")]
        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        /// <summary>
        /// FontStyle
        /// </summary>
        [Bindable(true), Category("Appearance")]
        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }
        /// <summary>
        /// FontWeight
        /// </summary>
        [Bindable(true), Category("Appearance")]
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        /// <summary>
        /// Foreground
        /// </summary>
        [Bindable(true), Category("Appearance")]
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// Background
        /// </summary>
        [Bindable(true), Category("Appearance")]
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Text
        /// </summary>
        [Localizability(LocalizationCategory.Text)]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// TextAlignment
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// ExtendedTextTrimming
        /// </summary>
        public ExtendedTextTrimming ExtendedTextTrimming
        {
            get { return (ExtendedTextTrimming)GetValue(ExtendedTextTrimmingProperty); }
            set { SetValue(ExtendedTextTrimmingProperty, value); }
        }

        /// <summary>
        /// IsTrimming
        /// </summary>
        public bool IsTrimming
        {
            get { return (bool)GetValue(IsTrimmingProperty); }
            // Settable only through the private key, so outside code and bindings can read the
            // flag but not write it.
            private set { SetValue(IsTrimmingPropertyKey, value); }
        }

        /// <summary>
        /// ShowToolTipOnTrimmedText
        /// </summary>
        public bool ShowToolTipOnTrimmedText
        {
            get { return (bool)GetValue(ShowToolTipOnTrimmedTextProperty); }
            set { SetValue(ShowToolTipOnTrimmedTextProperty, value); }
        }

        #endregion CLR Properties

        #region Base Class Overrides

        /// <summary>
        /// MeasureOverride
        /// </summary>
        /// <param name="constraint">Size</param>
        /// <returns>Measured Size</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = Size.Empty;

            // Rebuilds from scratch on every pass, so MaxTextWidth and Trimming from an earlier
            // pass are dropped, and an earlier PathEllipsis replacement is replaced by the full
            // text again.
            UpdateFormattedText(Text);
            size = new Size(m_FormattedText.Width, m_FormattedText.Height);

            // Trimming is considered only under a finite width, so under an infinite width, as
            // inside a horizontal StackPanel, the text keeps its natural size. Example: a natural
            // width of 180 against a constraint of 150 takes this branch and reports 150; against
            // 200 it takes the else branch and reports 180.
            if (!double.IsInfinity(constraint.Width) && size.Width > constraint.Width)
            {
                // Maps the enum onto FormattedText.Trimming; with the ellipsis values
                // FormattedText itself cuts the line at the MaxTextWidth set below and appends an
                // ellipsis.
                switch (this.ExtendedTextTrimming)
                {
                    case ExtendedTextTrimming.None:
                        m_FormattedText.Trimming = TextTrimming.None;
                        break;
                    case ExtendedTextTrimming.WordEllipsis:
                        m_FormattedText.Trimming = TextTrimming.WordEllipsis;
                        break;
                    case ExtendedTextTrimming.CharacterEllipsis:
                        m_FormattedText.Trimming = TextTrimming.CharacterEllipsis;
                        break;
                    // FormattedText has no path trimming, so the cache is replaced by a shortened
                    // string when one fits; otherwise it stays the full text with Trimming left at
                    // None.
                    case ExtendedTextTrimming.PathEllipsis:
                        string pathText = Text;
                        if (!string.IsNullOrEmpty(pathText))
                        {
                            CalculatePathTrimming(pathText, constraint.Width);
                        }
                        break;
                }

                // Only the width is clipped; the height stays the single-line height measured
                // above. MaxTextWidth is set on whatever object the cache now holds, including a
                // PathEllipsis replacement, and being nonzero it also makes OnRender draw from the
                // left edge.
                size.Width = constraint.Width;
                m_FormattedText.MaxTextWidth = size.Width;

                IsTrimming = true;
                // While the text is trimmed and this option is on, the ToolTip holds the full
                // text.
                if (ShowToolTipOnTrimmedText)
                {
                    this.ToolTip = Text;
                }
            }
            else
            {
                IsTrimming = false;
                if (ShowToolTipOnTrimmedText)
                {
                    // When the text fits, the ToolTip is set to null, which also removes any
                    // ToolTip assigned from outside while the option is on.
                    this.ToolTip = null;
                }
            }

            return size;
        }

        /// <summary>
        /// OnRender
        /// </summary>
        /// <param name="drawingContext">DrawingContext</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // RenderSize comes from arrange, so the rectangle starts at 0,0 and uses the arranged
            // size, which can differ from the measured one.
            Rect rect = new Rect(this.RenderSize);

            Brush background = this.Background;
            // A null Background paints nothing; the default Transparent still paints, which keeps
            // the area hit-testable.
            if (background != null)
            {
                drawingContext.DrawRectangle(background, null, rect);
            }

            // A zero-width layout skips the text but still paints the background.
            if (m_FormattedText != null && rect.Width > 0)
            {
                // Without MaxTextWidth, FormattedText positions right- and center-aligned text
                // relative to the origin, so the origin moves to the right edge or the middle. Text
                // is always drawn from the top, with no vertical centering.
                double x = rect.Left;
                if (m_FormattedText.MaxTextWidth == 0 && m_FormattedText.TextAlignment == TextAlignment.Right)
                {
                    x = rect.Right;
                }
                else if (m_FormattedText.MaxTextWidth == 0 && m_FormattedText.TextAlignment == TextAlignment.Center)
                {
                    // The rectangle's left is 0, so half the width is its middle.
                    x = rect.Width / 2;
                }
                drawingContext.DrawText(m_FormattedText, new System.Windows.Point(x, 0));
            }
        }

        #endregion Base Class Overrides

        #region DependencyProperty Callbacks

        /// <summary>
        /// OnTextChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// OnFontFamilyChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Writes the new value straight into the cached object, so the cache matches the
            // property before any new measure; the next MeasureOverride rebuilds the cache from
            // the properties in any case. These font properties carry only the Inherits flag, so
            // an inherited change from an ancestor arrives through this callback as well.
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontFamily((FontFamily)e.NewValue);
            }
        }

        /// <summary>
        /// OnFontSizeChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontSize((double)e.NewValue);
            }
        }

        /// <summary>
        /// OnFontStretchChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnFontStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontStretch((FontStretch)e.NewValue);
            }
        }

        /// <summary>
        /// OnFontStyleChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontStyle((FontStyle)e.NewValue);
            }
        }

        /// <summary>
        /// OnFontWeightChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnFontWeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontWeight((FontWeight)e.NewValue);
            }
        }

        /// <summary>
        /// OnForegroundChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                // Applies the brush to the whole text, since no range is given.
                formattedText.SetForegroundBrush((Brush)e.NewValue);
            }
        }

        /// <summary>
        /// OnTextAlignmentChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                // TextAlignment is flagged AffectsRender only, so this in-place write is how the
                // cache picks up a change without a new measure; when MaxTextWidth is 0 it also
                // decides OnRender's starting x.
                formattedText.TextAlignment = (TextAlignment)e.NewValue;
            }
        }

        /// <summary>
        /// OnExtendedTextTrimmingChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnExtendedTextTrimmingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }

        #endregion DependencyProperty Callbacks

        #region Helpers

        protected FormattedText FormattedText
        {
            get
            {
                // Exposes the cache to derived types and to the static callbacks; measure can
                // replace the object on every pass, so no reference to it should be kept across
                // layouts.
                return m_FormattedText;
            }
        }

        /// <summary>
        /// UpdateFormattedText
        /// </summary>
        /// <param name="text">string</param>
        private void UpdateFormattedText(string text)
        {
            // FormattedText does not accept null text, so a null Text is laid out as an empty
            // string.
            if (text == null)
            {
                text = "";
            }

            // Invariant culture is used whatever the element's Language is.
            CultureInfo culture = CultureInfo.InvariantCulture;

            // Typeface, size and brush are read from the properties at call time, so values
            // changed between measures are picked up here.
            m_FormattedText = new FormattedText(text,
                culture,
                this.FlowDirection,
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                this.FontSize,
                this.Foreground);

            // Single line: with no MaxTextWidth set, Width is the full unwrapped text width that
            // MeasureOverride compares with the constraint.
            m_FormattedText.MaxLineCount = 1;
            m_FormattedText.TextAlignment = this.TextAlignment;
        }

        /// <summary>
        /// CalculatePathTrimming
        /// </summary>
        private void CalculatePathTrimming(string text, double width)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

            // Splits on both separators, but rejoining below uses DirectorySeparatorChar only, so
            // alternate separators come out as the primary one. Example:
            // "C:\Users\me\docs\file.txt" gives five parts.
            string[] aStr = text.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            // Text with no separator cannot be shortened this way, so the cache is left as the
            // full text.
            if (aStr.Length == 1)
            {
                return;
            }

            // Parts nStart to nEnd, inclusive, are hidden behind "..."; the run starts as the
            // single middle part, and iCount is the last index. With five parts: nStart = nEnd =
            // 2, iCount = 4.
            int nStart = aStr.Length / 2;
            int nEnd = nStart;
            int iCount = aStr.Length - 1;

            // Alternates growth of the hidden run: one more part on the left, then one on the
            // right.
            bool pick = true;

            // The loop stops as soon as either end reaches index 0 or iCount, checked after the
            // step, so a candidate hiding the first or last part is never tried, and if nothing
            // fits the cache keeps the full text. With two parts only "C:\..." is tried; with
            // three, only one candidate is tried as well.
            do
            {
                string str = "";
                FormattedText line;

                // Parts before nStart each get a trailing separator, then comes the ellipsis, then
                // the parts after nEnd each get a leading separator. With 2 and 2 the example
                // gives "C:\Users\...\docs\file.txt".
                for (int n = 0; n < nStart; n++)
                {
                    str += aStr[n] + Path.DirectorySeparatorChar;
                }
                str += "...";

                for (int n = nEnd + 1; n <= iCount; n++)
                {
                    str += Path.DirectorySeparatorChar + aStr[n];
                }

                // Uses the same culture, flow direction, typeface, size and brush as the cache, so
                // its width can be compared directly with the constraint.
                line = new FormattedText(
                    str,
                    culture,
                    this.FlowDirection,
                    typeface,
                    this.FontSize,
                    this.Foreground);

                line.MaxLineCount = 1;
                line.TextAlignment = this.TextAlignment;

                // The first candidate that fits becomes the cache, and the caller then sets its
                // MaxTextWidth.
                if (line.Width <= width)
                {
                    m_FormattedText = line;
                    return;
                }

                // Continuing the example: "C:\Users\...\docs\file.txt" is too wide, so nStart
                // becomes 1 and "C:\...\docs\file.txt" is tried. If that is too wide, nEnd becomes
                // 3 and "C:\...\file.txt" is tried. If that is too wide too, nStart becomes 0 and
                // the loop ends.
                if (pick)
                {
                    if (nStart > 0)
                    {
                        nStart--;
                    }
                }
                else
                {
                    if (nEnd < iCount)
                    {
                        nEnd++;
                    }
                }
                pick = !pick;
            }
            while (!(nStart == 0 || nEnd == iCount));
        }
        #endregion Helpers
    }
}
