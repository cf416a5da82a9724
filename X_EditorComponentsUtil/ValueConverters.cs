/*
 * Holds three unrelated binding helpers. One is a two-way converter between MTime and seconds as a
 * double. Another is a one-way converter that shows an element only when a PanZoomStates flag
 * value contains the flags passed as the converter parameter. The third is a ValuePropertyTrigger
 * for an operator editor tool, whose Value is the tool's label plus " Tool", with " *" appended
 * while the tool is active.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Braveren.TaltaNia;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Util
{
    #region MediaTime / TimeRange Conveters

    /// <summary>
    /// Converts MTime to, and from, seconds as a double.
    /// </summary>
    [ValueConversion(typeof(MTime), typeof(double))]
    public class ValueConverterMTimeToSeconds : IValueConverter
    {
        /// <summary>
        /// Any value that is not an MTime, including null, converts to 0 seconds instead of
        /// failing.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            double retVal = 0;
            if (value is MTime)
                retVal = ((MTime)value).Seconds;
            return retVal;
        }

        /// <summary>
        /// Only a boxed double is accepted; an int, a string or null gives a zero time rather than
        /// an error.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            MTime retVal = new MTime(0.0);
            if (value is double)
                retVal = new MTime((double)value);
            return retVal;
        }
    }

    #endregion

    #region Dashboard Specific Converters

    /// <summary>
    /// Converts a video view state to a visibility value in binding.
    /// </summary>
    public class ViewStateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = false;
            // Only the parameter's type is checked; value is cast directly, so a value that is not
            // a PanZoomStates with a valid parameter throws. Without a PanZoomStates parameter the
            // result is always Collapsed.
            if (parameter is PanZoomStates)
                visible = IsExist((PanZoomStates)value, (PanZoomStates)parameter);

            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        static bool IsExist(PanZoomStates elements, PanZoomStates element)
        {
            // True only when every bit of element is set in elements: value bits 011 with
            // parameter 010 gives Visible, parameter 110 gives Collapsed, and a zero parameter
            // always matches.
            return (elements & element) == element;
        }

        public object ConvertBack(object value,
            Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion

    #region Tool Property Trigger

    public class ToolPropertyTrigger : ValuePropertyTrigger
    {
        /// <summary>
        /// GetName reads tool.Type before the constructor body runs, so a null tool throws during
        /// base construction.
        /// </summary>
        public ToolPropertyTrigger(IOperatorEditorToolDescription tool, string hint, ChangeEventHandler change)
            : base(GetName(tool), hint, "", true, true, false, null, change)
        {
            mName = GetName(tool);
            Value = mName + " Tool";
            mTool = tool;
        }

        string mName;
        bool mActive = false;
        bool mCollapse = false;
        IOperatorEditorToolDescription mTool;

        public bool Active
        {
            get { return mActive; }
            set
            {
                // Setting the current state again returns early, so Value is not reassigned.
                if (value == mActive)
                    return;
                if (value)
                {
                    Value = mName + " Tool" + " *";
                    mActive = true;
                }
                else
                {
                    Value = mName + " Tool";
                    mActive = false;
                }
            }
        }

        public bool Collapse
        {
            get { return mCollapse; }
            set
            {
                // The value is only stored; nothing in this class reads it.
                mCollapse = value;
            }
        }

        public IOperatorEditorToolDescription Tool
        {
            get { return mTool; }
        }

        static string GetName(IOperatorEditorToolDescription tool)
        {
            switch (tool.Type)
            {
                case ToolType.Position: return "Position";
                case ToolType.Size: return "Size";
                case ToolType.Rotate: return "Rotate";
                case ToolType.Border: return "Border";
                case ToolType.Crop: return "Crop";
                case ToolType.Shadow: return "Shadow";
                case ToolType.Transparency: return "Transparency";
                case ToolType.Brightness: return "Brightness";
                case ToolType.Contrast: return "Contrast";
                // Tool types outside the listed ones get the label "Unknown", giving a Value of
                // "Unknown Tool".
                default: return "Unknown";
            }
        }

    }

    #endregion
}
