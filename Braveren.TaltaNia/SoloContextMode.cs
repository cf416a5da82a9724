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
        All,
        PickedOut       // the source picked out of its sequence: the player gets no video node (IMGPlayerModel.SetSolo)
    }
}
