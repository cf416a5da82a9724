using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Transport state as bits. Named states are combinations: Pause has the same value as Ready,
    /// and FastFwd has the same value as CueFwd, so a switch on these values cannot tell them
    /// apart.
    /// </summary>
    [Flags]
    public enum PlayerStates : uint
    {
        None     = 0,
        Present  = 0x1,
        Loaded   = 0x2,
        Winded   = 0x4,
        // Following two states are mutually exclusive, each paints frames
        Playing  = 0x8,
        Searching = 0x10,
        // End of Playing Frame Painting mutual exclusion.
        Recording = 0x20,
        // Only one of these following states at a time.
        //  - The first two are mutually exclusive (Shuttle unset == Frame based rate)
        Shuttle   = 0x40,
        /// <summary>
        /// Cueing is 0x80 and Preparing is 0x100.
        /// </summary>
        Cueing    = 0x80,
        Preparing = (uint)0x100,
        // End of mutual exclusion.
        Reverse   = (uint)0x80000000,
        /// <summary>
        /// Direction and modifier bits sit at the top of the uint, apart from the mode bits.
        /// </summary>
        Range     = (uint)0x40000000,
        Dropped   = (uint)0x20000000,
        // Other stuff
        Dmc       = (uint)0x10000000,

        /// <summary>
        /// Stop is the state with no Winded bit set.
        /// </summary>
        Stop      = Loaded | Present,
        Ready     = Loaded | Winded | Present,
        Pause     = Winded | Loaded | Present,
        PlayFwd   = Winded | Loaded | Present | Playing,
        PlayRev   = Winded | Loaded | Present | Playing | Reverse,
        FastFwd   = Winded | Loaded | Present      | Cueing,
        Rewind    = Winded | Loaded | Present |      Cueing | Reverse,
        ShuttleFwd= Winded | Loaded | Present | Shuttle,
        ShuttleRev= Winded | Loaded | Present | Shuttle | Reverse,
        SearchFwd = Winded | Loaded | Present   | Searching,
        SearchRev = Winded | Loaded | Present   | Searching | Reverse,
        Rec       = Winded | Loaded | Present | Playing | Recording,
        CueFwd    = Winded | Loaded | Present | Cueing,
        CueRev    = Winded | Loaded | Present | Cueing | Reverse,
        PlayRange = Loaded | Winded | Present | Playing | Range
    }
}
