using System;

namespace Braveren.TaltaNia
{
    //---------------------------------------
    // Types
    //---------------------------------------
    // The enums here must match their equivalents in .../PKL/DataServices/Src/Common/Data_Object.h
    // Note: Video_Effect = 5, Audio_Effect = 6, but that's no longer supported by the NG.
    public enum ObjectType
    {
        /// <summary>
        /// Values are implicit and sequential: AV_Clip is 1, Still 4 and Soundstage 11. Inserting
        /// or reordering members shifts every later value and breaks the match with the native
        /// header.
        /// </summary>
        NGObject = 0,
        AV_Clip,
        Video_Clip,
        Audio_Clip,
        Still,
        Filter,
        Transition,
        Sequence,
        DVD,
        Title,
        Montage,
        Soundstage
    }

    public enum IdentifierType
    {
        Main,
        Fader,
        Panner
    }

    //---------------------------------------------------------------------
    //
    //        Selection Defines
    //
    //        ExclusiveSelection: Clear selection before selecting
    //        Toggle: If object isn't in union, select it; otherwise deselect it
    //        UnionSelection: Select the object
    //
    //---------------------------------------------------------------------

    public enum SelectionType
    {
        Exclusive,
        Toggle,
        Extend
    }

    // Note: this must match TrimPosition in .../Pkl/DataServices/Src/Common/Data_Defs.h
    public enum TrimPosition
    {
        /// <summary>
        /// None is 0, and the declaration order sets the values that must match the native enum.
        /// </summary>
        None,
        In,
        Out,
    };

    public enum SpeedMode
    {
        None,
        Stretch,
        Constant,
    };

    [Flags]
    public enum SpeedOptions
    {
        /// <summary>
        /// Flags is the mask of both option bits, 0x0003.
        /// </summary>
        None            = 0x0000,
        Smooth          = 0x0001,   // if not set -> Linear
        HoldPitch       = 0x0002,
        Flags           = 0x0003,
    };

    public enum TrimType
    {
        None,
        Rec,
        Fade,
        RecAndFade,
        Gap,
    };

    public enum TrimSelectType
    {
        Normal,
        Add,
        Exclusive,
        ClosestAll,
        Closest,
    }

    // This must match SequenceMode in .../Pkl/DataServices/Src/Common/Defines.h
    public enum SequenceEditMode
    {
        /// <summary>
        /// Values run from None at 0 to Ripple_Trim at 8, and the order must be kept to stay in
        /// step with SequenceMode.
        /// </summary>
        None,
        Alternate,
        Smart,
        Overwrite,
        Ripple,
        Smart_Trim,
        Alternate_Trim,
        Overwrite_Trim,
        Ripple_Trim,
    };
}
