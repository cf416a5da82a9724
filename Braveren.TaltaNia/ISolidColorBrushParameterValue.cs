/*
 * Solid color brush value with read-write alpha, red, green and blue channels, each one byte and
 * so ranging from 0 to 255.
 */
namespace Braveren.TaltaNia
{
    public interface ISolidColorBrushParameterValue : IBrushParameterValue
    {
        byte ColorA
        {
            get;
            set;
        }

        byte ColorR
        {
            get;
            set;
        }

        byte ColorG
        {
            get;
            set;
        }

        byte ColorB
        {
            get;
            set;
        }
    }
}
