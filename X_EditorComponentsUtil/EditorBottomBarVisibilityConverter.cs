/*
 * Converts a flags set of bottom-bar elements into a Visibility, either for one element named by
 * the binding parameter or for a separator border whose visibility depends on a combination of
 * elements. Convert casts the bound value to the flags and picks an element test or a border rule
 * from the parameter. Every rule reduces to bit tests through IsExist. False maps to Collapsed
 * rather than Hidden, so the hidden parts take no layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class EditorBottomBarVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be an EditorBottomBarElements value, or this unboxing cast
            // fails.
            var ebbElements = (EditorBottomBarElements)value;
            bool visible;
            if (parameter is EditorBottomBarElements)
            {
                var queryElement = (EditorBottomBarElements)parameter;
                visible = IsExist(ebbElements, queryElement);
            }
            else
            {
                // Any parameter that is not an element must be a border element, or this cast
                // throws.
                var borderParam = (EditorBottomBarBorderElements)parameter;

                switch (borderParam)
                {
                    case EditorBottomBarBorderElements.InfoBorder:
                        // Shown with clip info, or when neither navigator nor play direction is
                        // present; for example, a set holding only Navigator gives false.
                        visible = IsExist(ebbElements, EditorBottomBarElements.ClipInfo) ||
                            !(IsExist(ebbElements, EditorBottomBarElements.Navigator) ||
                              IsExist(ebbElements, EditorBottomBarElements.PlayDirection));
                        break;
                    case EditorBottomBarBorderElements.FirstGroupBorder:
                        visible = !IsExist(ebbElements, EditorBottomBarElements.ClipInfo) &&
                            (IsExist(ebbElements, EditorBottomBarElements.ClipInPoint) ||
                            IsExist(ebbElements, EditorBottomBarElements.Navigator) ||
                            IsExist(ebbElements, EditorBottomBarElements.PlayDirection));
                        break;
                    case EditorBottomBarBorderElements.SecondGroupBorder:
                        visible = IsExist(ebbElements, EditorBottomBarElements.MarkerActionsOut) ||
                            IsExist(ebbElements, EditorBottomBarElements.MarkerActionsScreenComment);
                        break;
                    case EditorBottomBarBorderElements.ThirdGroupBorder:
                        // Shown only when clip length is absent and at least one of the four
                        // elements below is present.
                        visible = !IsExist(ebbElements, EditorBottomBarElements.ClipLength) &&
                        (IsExist(ebbElements, EditorBottomBarElements.ClipOutPoint) ||
                        IsExist(ebbElements, EditorBottomBarElements.ClipTypeIndication) ||
                        IsExist(ebbElements, EditorBottomBarElements.OutputIndication) ||
                        IsExist(ebbElements, EditorBottomBarElements.QuickRenderOutputData));
                        break;
                    case EditorBottomBarBorderElements.BeforeAfterLeftBorder:
                        visible = IsExist(ebbElements, EditorBottomBarElements.ClipTypeIndication);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// True only when every bit of element is set in elements, so a combined element needs all
        /// of its parts present.
        /// </summary>
        private static bool IsExist(EditorBottomBarElements elements, EditorBottomBarElements element)
        {
            return (elements & element) == element;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
