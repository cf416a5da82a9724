/*
 * Lists operator categories, from Unknown to SoundStageExtUi.
 */
namespace Braveren.TaltaNia
{
    public enum OperatorCategory
    {
        /// <summary>
        /// Each value is explicit, running 0 to 19 without gaps, so a stored number keeps its
        /// meaning even if members are reordered.
        /// </summary>
        Unknown = 0,
        Filter = 1,
        Transition = 2,
        Title = 3,
        DVDMenu = 4,
        Montage = 5,
        Transformer = 6,
        TitleMotion = 7,
        TitleLook = 8,
        SmartMovie = 9,
        SmartSlide = 10,
        SmartDVD = 11,
        File = 12,
        SmartWebpage = 13,
        Disc = 14,
        Web = 15,
        Device = 16,
        SoundStage = 17,
        MenuButton = 18,
        SoundStageExtUi = 19,
    }
}
