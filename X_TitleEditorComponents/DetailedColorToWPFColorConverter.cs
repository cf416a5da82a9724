/*
 * Converts between the editor's brush parameter values and WPF brushes, for multi-bindings.
 * Convert takes the first non-null bound value that is a solid or linear-gradient parameter value
 * and builds a SolidColorBrush or a horizontal LinearGradientBrush rotated by the model angle.
 * ConvertBack reverses this into a two-slot array, with the solid result in slot 0 and the
 * gradient result in slot 1, so a caller can take whichever is non-null.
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
    public class DetailedColorToWPFColorConverter : IMultiValueConverter
    {      
        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Passes for Brush and its base types such as object; a target like SolidColorBrush
            // throws.
            if (!targetType.IsAssignableFrom(typeof(System.Windows.Media.Brush)))
                throw new InvalidOperationException("The target must be a Brush!");

            ISolidColorBrushParameterValue solidColorBrushModel = null;
            ILinearGradientBrushParameterValue gradient = null;
            // Both variables are reassigned on each non-null value and the loop breaks on the
            // first match, so at most one of them is non-null afterwards; values of other types
            // are skipped.
            foreach (var value in from value in values where value != null select value)
            {
                solidColorBrushModel = value as ISolidColorBrushParameterValue;
                if (solidColorBrushModel!=null)
                    break;
                gradient = value as ILinearGradientBrushParameterValue;
                if(gradient!=null)
                    break;
            }
            // Each ARGB channel is copied directly; for example, model channels 255, 255, 0, 0
            // give opaque red.
            if (solidColorBrushModel!=null)
            {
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

            if (gradient!=null)
            {
                // Colours and positions are paired by index, so unequal counts cannot form stops;
                // the mismatch is logged and no brush is returned.
                if (gradient.Colors.Count != gradient.ColorPositionPercents.Count)
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "ModelGradientToWPFGradientConverter::Convert - The models color count does not match the models color position percent. \n");
                    return null;
                }

                GradientStopCollection gradientStopCollection = new GradientStopCollection();

                int index = 0;
                // The index++ inside the projection advances once per colour as the query is
                // enumerated, so colour k gets position k; with positions 0.0 and 1.0, the first
                // colour sits at the left edge and the second at the right.
                foreach (GradientStop gradientStop in from color in gradient.Colors
                                                      select new GradientStop(
                                                          new System.Windows.Media.Color()
                                                              {
                                                                  A = color.ColorA,
                                                                  R = color.ColorR,
                                                                  G = color.ColorG,
                                                                  B = color.ColorB,
                                                              }, gradient.ColorPositionPercents[index++]))
                {
                    gradientStopCollection.Add(gradientStop);
                }

                // Rotate the gradient to the selected angle.  We don't used the GradientBrush's angle property since
                // it isn't shared by all other brushes

                LinearGradientBrush linearGradientBrush = new LinearGradientBrush(gradientStopCollection,
                                                                                  new Point(0, 0), new Point(1, 0))
                    {RelativeTransform = new RotateTransform(-gradient.Angle, 0.5, 0.5)};

                // The brush axis runs from (0,0) to (1,0) in relative units and spins about the
                // centre (0.5,0.5) by the negated model angle; a model Angle of 30 becomes a
                // RotateTransform of -30, which ConvertBack negates back to 30.
                return linearGradientBrush;
            }
            
            // Reached when values is empty, all null, or holds no solid or gradient parameter
            // value.
            return null;
        }       

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetTypes.Select(p => !p.IsAssignableFrom(typeof (IBrushParameterValue))).Count() < 2)
                throw new InvalidOperationException("The target must be assignable from IBrushParameterValue!");
            // A solid brush fills slot 0 only; the instance comes from
            // ClassTypeImplementingInterface, so no concrete type is named here.
            SolidColorBrush solidColor = value as SolidColorBrush;
            if (solidColor != null)
            {
                ISolidColorBrushParameterValue solidColorBrushModel =
                    ClassTypeImplementingInterface.CreateInstance<ISolidColorBrushParameterValue>();

                solidColorBrushModel.ColorA = solidColor.Color.A;
                solidColorBrushModel.ColorR = solidColor.Color.R;
                solidColorBrushModel.ColorG = solidColor.Color.G;
                solidColorBrushModel.ColorB = solidColor.Color.B;
                return new object[] { solidColorBrushModel, null };
            }

            LinearGradientBrush gradientLinearBrush = value as LinearGradientBrush;
            if (gradientLinearBrush != null)
            {
                ILinearGradientBrushParameterValue linearGradientBrushModel =
                    ClassTypeImplementingInterface.CreateInstance<ILinearGradientBrushParameterValue>();

                linearGradientBrushModel.Colors = new List<ISolidColorBrushParameterValue>();
                linearGradientBrushModel.ColorPositionPercents = new List<double>();

                // Can pass in an angle as the parameter to use instead of the linear gradient brush's
                if (parameter is double)
                    linearGradientBrushModel.Angle = (double) parameter;
                else if (gradientLinearBrush.RelativeTransform is RotateTransform)
                    linearGradientBrushModel.Angle = -((RotateTransform) gradientLinearBrush.RelativeTransform).Angle;
                // Stops are read in collection order, and each Offset is stored unchanged as its
                // position, so a Convert round trip keeps the same positions.
                foreach (GradientStop gradientStop in gradientLinearBrush.GradientStops)
                {
                    ISolidColorBrushParameterValue color =
                        ClassTypeImplementingInterface.CreateInstance<ISolidColorBrushParameterValue>();

                    color.ColorA = gradientStop.Color.A;
                    color.ColorR = gradientStop.Color.R;
                    color.ColorG = gradientStop.Color.G;
                    color.ColorB = gradientStop.Color.B;

                    linearGradientBrushModel.Colors.Add(color);
                    linearGradientBrushModel.ColorPositionPercents.Add(gradientStop.Offset);
                }
                return new object[] { null, linearGradientBrushModel };
            }

            // Any other brush type, or a null value, yields two null slots rather than null, so
            // callers can still index the pair.
            return new object[2];
        }

    }
}
