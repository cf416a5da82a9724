/*
 * Hides the text of tool labels one at a time as a grid column narrows and brings it back as the
 * column widens, through attached properties set on TextBlocks. Setting IsTextTrimmedOn to true
 * waits for the block's Loaded event, finds the ancestor Grid named by MainGridName and registers
 * the block in a collection stored on that grid. CheckTrim compares the width of the named column
 * with the ancestor named by ToolsHolderGridName and sets IsTextTrimmed. The grid's SizeChanged
 * handler rechecks one block per resize, and its Unloaded handler drops the list and re-arms
 * registration for the next load.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public static class TextTrimmingCustom
    {
        public static readonly DependencyProperty MainGridNameProperty =
              DependencyProperty.RegisterAttached("MainGridName", typeof(string), typeof(TextTrimmingCustom), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MainGridColumnNameProperty =
            DependencyProperty.RegisterAttached("MainGridColumnName", typeof(string), typeof(TextTrimmingCustom), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ToolsHolderGridNameProperty =
            DependencyProperty.RegisterAttached("ToolsHolderGridName", typeof(string), typeof(TextTrimmingCustom), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The per-grid registration list, set on the main grid rather than on the TextBlocks; its
        /// order decides which block is trimmed or restored next.
        /// </summary>
        public static readonly DependencyProperty TextBlockObjectsProperty =
            DependencyProperty.RegisterAttached("TextBlockObjects", typeof(Collection<TextBlock>), typeof(TextTrimmingCustom), new PropertyMetadata(null));

        public static readonly DependencyProperty IsTextTrimmedOnProperty =
            DependencyProperty.RegisterAttached("IsTextTrimmedOn", typeof(bool), typeof(TextTrimmingCustom), new PropertyMetadata(false, IsTextTrimmedOnChanged));

        /// <summary>
        /// The result flag written by CheckTrim; within this class only the SizeChanged handler
        /// reads it, to choose the next block.
        /// </summary>
        public static readonly DependencyProperty IsTextTrimmedProperty =
            DependencyProperty.RegisterAttached("IsTextTrimmed", typeof(bool), typeof(TextTrimmingCustom), new PropertyMetadata(false));

        public static string GetMainGridName(DependencyObject element)
        {
            return (string)element.GetValue(MainGridNameProperty);
        }

        public static void SetMainGridName(DependencyObject element, string value)
        {
            element.SetValue(MainGridNameProperty, value);
        }

        public static string GetMainGridColumnName(DependencyObject element)
        {
            return (string)element.GetValue(MainGridColumnNameProperty);
        }

        public static void SetMainGridColumnName(DependencyObject element, string value)
        {
            element.SetValue(MainGridColumnNameProperty, value);
        }

        public static string GetToolsHolderGridName(DependencyObject element)
        {
            return (string)element.GetValue(ToolsHolderGridNameProperty);
        }

        public static void SetToolsHolderGridName(DependencyObject element, string value)
        {
            element.SetValue(ToolsHolderGridNameProperty, value);
        }

        public static Collection<TextBlock> GetTextBlockObject(DependencyObject element)
        {
            return (Collection<TextBlock>)element.GetValue(TextBlockObjectsProperty);
        }

        public static void SetTextBlockObject(DependencyObject element, Collection<TextBlock> value)
        {
            element.SetValue(TextBlockObjectsProperty, value);
        }

        public static bool GetIsTextTrimmedOn(DependencyObject element)
        {
            return (bool)element.GetValue(IsTextTrimmedOnProperty);
        }

        public static void SetIsTextTrimmedOn(DependencyObject element, bool value)
        {
            element.SetValue(IsTextTrimmedOnProperty, value);
        }

        /// <summary>
        /// The cast assumes the property is set on a TextBlock. Only a change to true acts, and
        /// turning it back to false detaches nothing already registered.
        /// </summary>
        private static void IsTextTrimmedOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                ((TextBlock)d).Loaded += new RoutedEventHandler(TextBlock_Loaded);
            }
        }

        private static void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
            FrameworkElement parent = VisualTreeHelper.GetParent(textBlock) as FrameworkElement;

            // Unsubscribed at once so that registration runs once per load; the Unloaded handler
            // subscribes it again.
            textBlock.Loaded -= TextBlock_Loaded;
            // The walk climbs through FrameworkElement ancestors and stops at the first Grid with
            // the configured name; if there is none, the block stays unregistered with
            // IsTextTrimmedOn still true.
            while (parent != null)
            {

                Grid mainGrid = parent as Grid;
                if (mainGrid != null && mainGrid.Name == GetMainGridName(textBlock))
                {
                    System.Console.WriteLine("MainGrid " + mainGrid.GetHashCode().ToString());
                    // The first check may trim the block right away when the column is already
                    // narrower than its holder.
                    if (CheckTrim(textBlock, mainGrid, true))
                    {
                        Collection<TextBlock> textBlocks = GetTextBlockObject(mainGrid);
                        if (textBlocks == null)
                        {
                            textBlocks = new Collection<TextBlock>();
                            SetTextBlockObject(mainGrid, textBlocks);
                        }
                        // Grid handlers are attached only when the first block joins an empty
                        // list, so several blocks sharing a grid do not attach them twice.
                        if (textBlocks.Count == 0)
                        {
                            mainGrid.SizeChanged += mainGrid_SizeChanged;
                            mainGrid.Unloaded += mainGrid_Unloaded;
                        }
                        textBlocks.Add(textBlock);
                    }
                    else
                    {
                        // No holder ancestor was found, so the block is switched off and never
                        // registered.
                        SetIsTextTrimmedOn(textBlock, false);
                    }
                    break;
                }
                else
                {
                    parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
                }
            }

        }

        private static void mainGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            Grid mainGrid = sender as Grid;
            mainGrid.SizeChanged -= mainGrid_SizeChanged;
            mainGrid.Unloaded -= mainGrid_Unloaded;
            Collection<TextBlock> textBlocks = GetTextBlockObject(mainGrid);
            if (textBlocks != null)
            {
                foreach (TextBlock textBlock in textBlocks)
                {
                    // Removing before adding leaves at most one subscription, even for a block
                    // that has not loaded since the last unload.
                    textBlock.Loaded -= TextBlock_Loaded;
                    textBlock.Loaded += TextBlock_Loaded;
                }
                // The property is cleared so that the next Loaded creates a fresh list, whose
                // empty count reattaches SizeChanged and Unloaded.
                SetTextBlockObject(mainGrid, null);
                textBlocks.Clear();
            }
        }

        /// <summary>
        /// Returns false only when no ancestor named by ToolsHolderGridName exists; the widths only
        /// change IsTextTrimmed. The column width comes from the last column with the matching
        /// name, or stays 0 when none matches. When hiding, a column of 120 and a holder of 150
        /// trim the block. When showing, a column of 300, a holder of 150 and text of 100 restore
        /// it, since 300 &gt; 250, while a column of 240 keeps it trimmed until its text fits
        /// beside the holder.
        /// </summary>
        private static bool CheckTrim(TextBlock child, Grid mainGrid, bool isHideCondition)
        {
            string mainGridColName = GetMainGridColumnName(child);
            double colWidth = 0;
            foreach (ColumnDefinition colDef in mainGrid.ColumnDefinitions)
            {
                if (colDef.Name == mainGridColName)
                {
                    colWidth = colDef.ActualWidth;
                }
            }

            FrameworkElement controlParent;
            FrameworkElement child1_Parent = VisualTreeHelper.GetParent(child) as FrameworkElement;
            for (controlParent = child1_Parent; controlParent != null; controlParent = VisualTreeHelper.GetParent(controlParent) as FrameworkElement)
            {
                if (controlParent.Name == GetToolsHolderGridName(child))
                {
                    break;
                }
            }

            if (controlParent != null)
            {
                if (isHideCondition)
                {
                    if (colWidth < controlParent.ActualWidth)
                    {
                        SetIsTextTrimmed(child, true);
                    }
                }
                else
                {
                    if (colWidth > (controlParent.ActualWidth + GetTextMinWidth(child)))
                    {
                        SetIsTextTrimmed(child, false);
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only one block changes per size event. A narrower grid trims the first untrimmed block
        /// in registration order; an equal or wider one restores the last trimmed block, so blocks
        /// come back in the reverse of the order in which they were hidden.
        /// </summary>
        private static void mainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Collection<TextBlock> textBlocks = GetTextBlockObject(sender as DependencyObject);
            Grid mainGrid = sender as Grid;
            if (e.NewSize.Width < e.PreviousSize.Width)
            {
                TextBlock toHideTextBlock = null;
                foreach (TextBlock child in textBlocks)
                {
                    if (!GetIsTextTrimmed(child))
                    {
                        toHideTextBlock = child;
                        break;
                    }
                }
                if (toHideTextBlock != null)
                {
                    CheckTrim(toHideTextBlock, mainGrid, true);
                }
            }
            else
            {
                TextBlock toShowTextBlock = null;
                for (int i = textBlocks.Count - 1; i >= 0; i--)
                {
                    TextBlock child = textBlocks[i];
                    if (GetIsTextTrimmed(child))
                    {
                        toShowTextBlock = child;
                        break;
                    }
                }
                if (toShowTextBlock != null)
                {
                    CheckTrim(toShowTextBlock, mainGrid, false);
                }
            }
        }

        public static void SetIsTextTrimmed(TextBlock target, bool value)
        {
            target.SetValue(IsTextTrimmedProperty, value);
        }

        public static bool GetIsTextTrimmed(TextBlock element)
        {
            return (bool)element.GetValue(IsTextTrimmedProperty);
        }

        /// <summary>
        /// Measures the whole text in the block's font, size and current culture; the width
        /// includes trailing spaces and is the extra room CheckTrim requires before showing the
        /// text again.
        /// </summary>
        private static double GetTextMinWidth(TextBlock textBlock)
        {
            Typeface typeface = new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch);

            FormattedText formattedText = new FormattedText(
                textBlock.Text,
                Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground);

            return formattedText.WidthIncludingTrailingWhitespace;
        }

    }
}
