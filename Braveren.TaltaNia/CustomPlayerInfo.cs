/*
 * Holds a mutable player type for mobile-device output, defaulting to PlayerType.None.
 */
namespace Braveren.TaltaNia
{
    //
    // Mobile Devices: Custom Player Information.
    //
    public class CustomPlayerInfo
    {
        public PlayerType PType;

        public CustomPlayerInfo()
        {
            PType = PlayerType.None;
        }

        public CustomPlayerInfo(PlayerType pt)
        {
            PType = pt;
        }

        /// <summary>
        /// Copy constructor; the argument must not be null.
        /// </summary>
        public CustomPlayerInfo(CustomPlayerInfo cpi)
        {
            PType = cpi.PType;
        }
    }
}
