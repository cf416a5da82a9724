/*
 * Single-value converter between the editor's brush parameter values and WPF brushes. Convert
 * turns a solid parameter value into a SolidColorBrush and a linear-gradient one into a horizontal
 * LinearGradientBrush rotated about its centre by the negated model angle. ConvertBack rebuilds
 * the parameter value from a SolidColorBrush or LinearGradientBrush, reading the angle from the
 * converter parameter when it is a double, otherwise from the brush's RotateTransform. Anything
 * else converts to null in both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using System.Windows.Media;


namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    [ValueConversion(typeof(IBrushParameterValue), typeof(System.Windows.Media.Brush))]
    public class ModelColorToWPFColorConverter : IValueConverter
    {      
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Brush itself and its base types pass; a narrower target such as SolidColorBrush
            // throws.
            if (!targetType.IsAssignableFrom(typeof(System.Windows.Media.Brush)))
                throw new InvalidOperationException("The target must be a Brush!");

            // Solid is tested first, so a value implementing both interfaces becomes a solid
            // brush.
            if (value is ISolidColorBrushParameterValue)
            {
                ISolidColorBrushParameterValue solidColorBrushModel = value as ISolidColorBrushParameterValue;

                SolidColorBrush solidColorBrush = new SolidColorBrush(
                    new System.Windows.Media.Color()
                    {
                        A = solidColorBrushModel.ColorA,
                        R = solidColorBrushModel.ColorR,
                        G = solidColorBrushModel.ColorG,
                        B = solidColorBrushModel.ColorB,
                    });

                return solidColorBrush;
            }

            if (value is ILinearGradientBrushParameterValue)
            {
                ILinearGradientBrushParameterValue linearGradientBrushModel = value as ILinearGradientBrushParameterValue;

                // Stops pair each colour with the position at the same index, so unequal lists
                // cannot be matched; the mismatch is logged and null returned.
                if (linearGradientBrushModel.Colors.Count != linearGradientBrushModel.ColorPositionPercents.Count)
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "ModelGradientToWPFGradientConverter::Convert - The models color count does not match the models color position percent. \n");
                    return null;
                }

                GradientStopCollection gradientStopCollection = new GradientStopCollection();

                // Counts position through Colors so colour k takes ColorPositionPercents[k];
                // positions are used as stop offsets as-is, e.g. 0.25 places the stop a quarter of
                // the way along.
                int index = 0;
                foreach (ISolidColorBrushParameterValue color in linearGradientBrushModel.Colors)
                {
                    GradientStop gradientStop = new GradientStop(
                        new System.Windows.Media.Color()
                        {
                            A = color.ColorA,
                            R = color.ColorR,
                            G = color.ColorG,
                            B = color.ColorB,
                        }, linearGradientBrushModel.ColorPositionPercents[index]);

                    gradientStopCollection.Add(gradientStop);

                    index++;
                }


                LinearGradientBrush linearGradientBrush = new LinearGradientBrush(gradientStopCollection,
                    new Point(0, 0), new Point(1, 0));

                // Rotate the gradient to the selected angle.  We don't used the GradientBrush's angle property since
                // it isn't shared by all other brushes

                RotateTransform rotateTransform = new RotateTransform(-linearGradientBrushModel.Angle, 0.5, 0.5);
                // A model Angle of 45 gives RotateTransform(-45, 0.5, 0.5): the rotation is about
                // the brush's centre, and the sign is flipped so ConvertBack can negate it back to
                // 45.
                linearGradientBrush.RelativeTransform = rotateTransform;

                return linearGradientBrush;
            }
            
            return null;
        }       

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {            
            // Passes for IBrushParameterValue and its base types such as object; a target like
            // ISolidColorBrushParameterValue throws.
            if (!targetType.IsAssignableFrom(typeof(IBrushParameterValue)))
                throw new InvalidOperationException("The target must be assignable from IBrushParameterValue!");

            // Channels are copied byte for byte, so a solid round trip returns the same ARGB
            // values.
            if (value is SolidColorBrush)
            {
                SolidColorBrush solidColor = value as SolidColorBrush;

                ISolidColorBrushParameterValue solidColorBrushModel = ClassTypeImplementingInterface.CreateInstance<ISolidColorBrushParameterValue>();

                solidColorBrushModel.ColorA = solidColor.Color.A;
                solidColorBrushModel.ColorR = solidColor.Color.R;
                solidColorBrushModel.ColorG = solidColor.Color.G;
                solidColorBrushModel.ColorB = solidColor.Color.B;

                return solidColorBrushModel;
            }
            else if (value is LinearGradientBrush)
            {
                LinearGradientBrush gradientLinearBrush = value as LinearGradientBrush;

                ILinearGradientBrushParameterValue linearGradientBrushModel = ClassTypeImplementingInterface.CreateInstance<ILinearGradientBrushParameterValue>();

                // If no instance could be created, control falls through to the final return null.
                if (linearGradientBrushModel != null)
                {
                    // Can pass in an angle as the parameter to use instead of the linear gradient brush's
                    if (parameter is double)
                        linearGradientBrushModel.Angle = (double)parameter;
                    else if (gradientLinearBrush.RelativeTransform is RotateTransform)
                        linearGradientBrushModel.Angle = -((RotateTransform)gradientLinearBrush.RelativeTransform).Angle;


                    linearGradientBrushModel.Colors = new List<ISolidColorBrushParameterValue>();
                    linearGradientBrushModel.ColorPositionPercents = new List<double>();

                    // Stops are read in collection order, and each Offset is stored unchanged as
                    // its position, so Convert rebuilds the same stops.
                    foreach (GradientStop gradientStop in gradientLinearBrush.GradientStops)
                    {
                        ISolidColorBrushParameterValue color = ClassTypeImplementingInterface.CreateInstance<ISolidColorBrushParameterValue>();

                        color.ColorA = gradientStop.Color.A;
                        color.ColorR = gradientStop.Color.R;
                        color.ColorG = gradientStop.Color.G;
                        color.ColorB = gradientStop.Color.B;

                        linearGradientBrushModel.Colors.Add(color);
                        linearGradientBrushModel.ColorPositionPercents.Add(gradientStop.Offset);
                    }

                    return linearGradientBrushModel;
                }
            }

            // Reached for a null value, any other brush type, or a failed gradient instance.
            return null;
        }

    }
}
