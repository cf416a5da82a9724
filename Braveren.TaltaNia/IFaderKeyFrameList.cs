namespace Braveren.TaltaNia
{
    #region Interfaces

    /// <summary>
    /// Definition of the key frame list interface for fader effects
    /// </summary>
    public interface IFaderKeyFrameList : IKeyFrameList
    {
        /// <summary>
        /// Obtains the fader value at a specified time
        /// </summary>
        /// <remarks>The specified time is always relative to the containing clip start.</remarks>
        /// <param name="time">Specified time</param>
        /// <returns>Fader value at the specified time</returns>
        double GetValue(MTime time);

        /// <summary>
        /// time is passed by ref and may be moved to a key within snap.
        /// </summary>
        FaderKeyType GetType(ref MTime time, MTime snap);
    }
    #endregion
}
