namespace Braveren.TaltaNia
{
    /// <summary>
    /// What plays along with the source when it is soloed.
    /// </summary>
    public enum SoloContextMode
    {
        Solo,
        SourceAndBackground,
        Track,
        TrackAndBackground,
        All
    }
}
