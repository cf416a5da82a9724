using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    #region public interface
    /// <summary>
    /// Members carry implicit values 0, 1, 2, 3.
    /// </summary>
    public enum GlobalSetting
    {
        /// <summary>
        /// Used as a key for Set and Get.
        /// </summary>
        GS_StillDuration,
        /// <summary>
        /// Used as a key for Set and Get.
        /// </summary>
        GS_TransitionDuration,
        /// <summary>
        /// Used as a key for Set and Get.
        /// </summary>
        GS_SEWPDuration,
        /// <summary>
        /// Used as a key for Set and Get.
        /// </summary>
        GS_TitleDuration
    }

    /// <summary>
    /// Values are floats, so callers convert durations.
    /// </summary>
    public interface IGlobalSettings : IPublicInterface
    {
        //Sets the value for a certain global
        bool Set(GlobalSetting Ident, float value);
        
        // Returns the current value for a certain knob.
        float Get(GlobalSetting Ident);

        /// <summary>
        /// Init and Exit bracket use of the settings.
        /// </summary>
        bool Init();
        /// <summary>
        /// Pairs with Init.
        /// </summary>
        bool Exit();
    }

    #endregion // public interface
}
