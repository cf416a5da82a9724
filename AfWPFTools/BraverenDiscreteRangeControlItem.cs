/*
 * A single step of the discrete range control, holding a fixed RangeValue set at construction and
 * two flags, IsInRangeValue and IsInMouseOverRangeValue, that the parent control sets for styles
 * to show. A left click, or entering the item with the left button held, executes
 * SetRangeValueCommand on the enclosing BraverenDiscreteRangeControl with the item's value, so
 * values flow up to the parent while the flags flow down from it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public class BraverenDiscreteRangeControlItem : Control
    {
        #region Constructors
        static BraverenDiscreteRangeControlItem()
        {
            // This is required otherwise the derived style will not be applied by default
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControlItem), new FrameworkPropertyMetadata(typeof(BraverenDiscreteRangeControlItem)));
        }

        public BraverenDiscreteRangeControlItem()
        {
        }

        /// <summary>
        /// Items are not tab stops, so tabbing passes over the steps; the parameterless constructor
        /// leaves RangeValue at 0.
        /// </summary>
        public BraverenDiscreteRangeControlItem(double rangeValue)
        {
            IsTabStop = false;
            mRangeValue = rangeValue;
        }
        #endregion

        #region Properties

        #region RangeValue
        public double RangeValue
        {
            get { return mRangeValue; }
        }
        #endregion

        #region IsInRangeValue
        public static readonly DependencyProperty IsInRangeValueProperty =
            DependencyProperty.RegisterAttached("IsInRangeValue",
            typeof(bool), typeof(BraverenDiscreteRangeControlItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool IsInRangeValue
        {
            get { return (bool)GetValue(IsInRangeValueProperty); }
            set { SetValue(IsInRangeValueProperty, value); }
        }
        #endregion

        #region IsInMouseOverRangeValue
        public static readonly DependencyProperty IsInMouseOverRangeValueProperty =
            DependencyProperty.RegisterAttached("IsInMouseOverRangeValue",
            typeof(bool), typeof(BraverenDiscreteRangeControlItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool IsInMouseOverRangeValue
        {
            get { return (bool)GetValue(IsInMouseOverRangeValueProperty); }
            set { SetValue(IsInMouseOverRangeValueProperty, value); }
        }
        #endregion

        #endregion

        #region Overrides
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            BraverenDiscreteRangeControl parent = VisualTree.FindParent<BraverenDiscreteRangeControl>(this);
            if(parent != null)
            {
				// With IsResetValueOnClick set, clicking the item equal to the current Value
				// resets it to Minimum: at Value 3, clicking item 3 gives Minimum while clicking
				// item 4 gives 4. Without it every click sets the item's own value.
				if (!parent.IsResetValueOnClick || this.mRangeValue != parent.Value)
					BraverenDiscreteRangeControl.SetRangeValueCommand.Execute(mRangeValue, parent);
				else BraverenDiscreteRangeControl.SetRangeValueCommand.Execute(parent.Minimum, parent);
			}
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Entering an item with the left button held sets its value, so dragging across the
            // row moves Value step by step.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                BraverenDiscreteRangeControl parent = VisualTree.FindParent<BraverenDiscreteRangeControl>(this);
                if (parent != null)
                {
                    BraverenDiscreteRangeControl.SetRangeValueCommand.Execute(mRangeValue, parent);
                }
            }
        }
        #endregion

        #region Private Members
        private double mRangeValue;
        #endregion
    }
}
