/*
 * Shows a shortened form of a path in a WPF TextBox while it lacks keyboard focus, and the full
 * path while it has focus. Activation binds the TextBox's Text one way to a MultiBinding over the
 * path, focus, width, padding and trimming switch. Each change in any of these reruns GetText,
 * which works out the width left for text. GetText then passes that width and GetFormattedText to
 * the strategy, which can measure candidate strings in the box's own font.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class TextBoxPathTrimmer : PathTrimmer
    {
        public TextBox TextBox { get; private set; }
        public IPathTrimmingStrategy Strategy { get; private set; }

        /// <summary>
        /// Extra width taken off the available width on top of the TextBox's own padding; the
        /// two-argument constructor sets it to 0.
        /// </summary>
        public double AdditionalPadding { get; private set; }

        public TextBoxPathTrimmer(TextBox textBox, IPathTrimmingStrategy strategy) : this(textBox, strategy, 0)
        {
        }

        public TextBoxPathTrimmer(TextBox textBox, IPathTrimmingStrategy strategy, double additionalPadding)
        {
            Strategy = strategy;
            TextBox = textBox;
            AdditionalPadding = additionalPadding;
        }

        protected override void ActivateCore()
        {
            // Trimming only starts once this is called; until then the TextBox keeps whatever Text
            // it had.
            SetPathBinding(TextBox);
        }

        protected virtual void SetPathBinding(TextBox textBox)
        {
            MultiBinding mb = new MultiBinding();
            // Values flow only from the sources to Text, so the shortened string is never written
            // back as the path.
            mb.Mode = BindingMode.OneWay;

            // The order of the bindings must match the indices in GetText 
            mb.Bindings.Add(new Binding()
            {
                Path = new PropertyPath(PathProperty),
                Source = textBox,
                Mode = BindingMode.OneWay,
            });
            // Binding focus makes the converter rerun when the user enters or leaves the box,
            // switching between full and trimmed text.
            mb.Bindings.Add(new Binding()
            {
                Path = new PropertyPath(UIElement.IsKeyboardFocusWithinProperty),
                Source = textBox,
                Mode = BindingMode.OneWay,
            });
            mb.Bindings.Add(new Binding()
            {
                Path = new PropertyPath(TextBox.ActualWidthProperty),
                Source = textBox,
                Mode = BindingMode.OneWay,
            });
            mb.Bindings.Add(new Binding()
            {
                Path = new PropertyPath(Control.PaddingProperty),
                Source = textBox,
                Mode = BindingMode.OneWay,
            });
            mb.Bindings.Add(new Binding()
            {
                Path = new PropertyPath(IsPathTrimmingEnabledProperty),
                Source = textBox,
                Mode = BindingMode.OneWay,
            });
            mb.Converter = new DelegateMultiValueConverter(GetText);
            // Replaces any binding already set on Text.
            textBox.SetBinding(TextBox.TextProperty, mb);
        }

        protected virtual string GetText(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The indices must match the order of the bindings in SetPathBinding above

            if (values.Length < 5)
            {
                // Any missing or wrongly typed value, such as one not yet resolved, makes Text
                // null.
                return null;
            }

            string text = values[0] as string;
            if (text == null)
            {
                return null;
            }

            if (!(values[1] is bool))
            {
                return null;
            }

            bool hasFocus = (bool)values[1];

            if (!(values[2] is double))
            {
                return null;
            }

            double actualWidth = (double)values[2];

            if (!(values[3] is Thickness))
            {
                return null; 
            }

            Thickness padding = (Thickness)values[3];

            if (!(values[4] is bool))
            {
                return null;
            }

            bool pathTrimmingEnabled = (bool)values[4];

            // For example, ActualWidth 200 with left and right padding of 2 and AdditionalPadding
            // 4 leaves 192 for the text.
            double availableWidth = actualWidth - padding.Left - padding.Right - AdditionalPadding;

            // The full path is shown whenever trimming is off or the box has focus, so editing
            // always works on the whole path.
            if (pathTrimmingEnabled && !hasFocus)
            {
                string trimmedPath = Strategy.GetTrimmedText(text, availableWidth, GetFormattedText);
                
                return trimmedPath;
            }
            else
            {
                return text;
            }
        }

        protected virtual FormattedText GetFormattedText(string text)
        {
            // Culture, font settings and size are read at each call, so measurements follow later
            // changes to the TextBox.
            CultureInfo culture = TextBox.Language.GetEquivalentCulture();

            Typeface typeface = new Typeface(
                TextBox.FontFamily,
                TextBox.FontStyle,
                TextBox.FontWeight,
                TextBox.FontStretch,
                null);
            // A single line and the box's alignment make the measured width match how the TextBox
            // lays out its one-line text.
            FormattedText fmtText = new FormattedText(
                text,
                culture,
                TextBox.FlowDirection,
                typeface,
                TextBox.FontSize,
                TextBox.Foreground)
            {
                MaxLineCount = 1,
                TextAlignment = TextBox.TextAlignment,
            };
            return fmtText;
        }
    }
}
