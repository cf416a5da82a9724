/*
 * Enumerates how a background is filled, by solid color, linear gradient, image or video, and how
 * it is fitted.
 */
namespace Braveren.TaltaNia
{
    public enum BackgroundFitModeTypes
    {
        FitMode_None = 0,
        FitMode_Stretch = 1,
        FitMode_KeepAspect = 2
    }

    public enum BackgroundType
    {
        None = 0,
        SolidColor = 1,
        LinearGradient = 2,
        Image = 3,
        Video = 4
    }
}
