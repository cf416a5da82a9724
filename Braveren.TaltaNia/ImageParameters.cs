/*
 * ImageParameters describes an image request and records which of its fields the caller actually
 * set. Each property setter stores the value and ORs the matching ImageParameterUsageFlags bit
 * into _usageFlags; ParameterUsage exposes that record and IsInUse tests it. Bits are only ever
 * added, so a property set back to its default stays marked as in use. ScaleAlgorithm and
 * GrabOptions supply the value types for two of those fields.
 */
using System;

namespace Braveren.TaltaNia
{
    public enum ScaleAlgorithm
    {
        None   = 0,
        Default = 1,
        Best = 2,
        Optimal = 3,
        Fast = 4,
        Bilinear = 5
    }

    [Flags]
    public enum GrabOptions
    {
        None                        = 0x0000,
        FullResolution              = 0x0001,
        EmbeddedThumbnailOnly       = 0x0002,
        EmbeddedThumbnailPreferred  = 0x0004,
        /// <summary>
        /// Union of the three option bits, usable as a mask.
        /// </summary>
        Flags                       = 0x0007,
    }

    [Flags]
    public enum ImageParameterUsageFlags
    {
        None                        = 0x0000,
        Position                    = 0x0001,
        Width                       = 0x0002,
        Height                      = 0x0004,
        ScalingAlgorithm            = 0x0008,
        GrabOptions                 = 0x0010,
        ClipIndex                   = 0x0020,
        ThumbnailIndex              = 0x0040,
        MarkIn                      = 0x0080,
        MarkOut                     = 0x0100,
        NoTopFilter                 = 0x0200,
        DontKeepAspect              = 0x0400,
        SquarePixels                = 0x0800,
        TrackIndex                  = 0x1000,
        Force2D                     = 0x2000,
        /// <summary>
        /// Union of all fourteen usage bits, 0x0001 through 0x2000.
        /// </summary>
        Flags                       = 0x3fff
    }

    /// <summary>
    /// A value type: passing it copies every field, including the usage record, so setters called
    /// in a method that receives it don't change the caller's copy.
    /// </summary>
    public struct ImageParameters
    {	
        /// <summary>
        /// MTime fields start as default(MTime) with no implementation, which MTime fills in from
        /// the registered factory when first used.
        /// </summary>
        private MTime                       _position;
        private UInt32                      _thumbnailIndex;
        private UInt32                      _width;
        private UInt32                      _height;
        private ScaleAlgorithm              _algorithm;
        private GrabOptions                 _grabOptions;
        /// <summary>
        /// One bit per property, set by that property's setter and never cleared in this struct.
        /// </summary>
        private ImageParameterUsageFlags    _usageFlags;
        private MTime                       _markIn;
        private MTime                       _markOut;
        private bool                        _noTopFilter;
        /// <summary>
        /// These four fields are public, so assigning one directly leaves its usage bit unset; only
        /// the property setters record use.
        /// </summary>
        public bool                         _dontKeepAspect;
        public bool                         _squarePixels;
        public UInt32                       _trackIndex;
        public UInt32                       _clipIndex;
        /// <summary>
        /// Stored inverted, so that a default struct, where this is false, reports Force2D as true.
        /// </summary>
        private bool                        _notforce2D;

        /// <summary>
        /// True only when every bit of the mask is set. Example: after setting only Width,
        /// IsInUse(Width) is true but IsInUse(Width | Height) is false; IsInUse(None) is always
        /// true because an empty mask matches anything.
        /// </summary>
        public bool IsInUse(ImageParameterUsageFlags parametersToTest)
        {
            return ((parametersToTest & _usageFlags) == parametersToTest);
        }

        public MTime Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                // The field is marked as in use even when the assigned value equals the default.
                _usageFlags |= ImageParameterUsageFlags.Position;
            }
        }  
        public UInt32 ThumbnailIndex
        {
            get
            {
                return _thumbnailIndex;
            }
            set
            {
                _thumbnailIndex = value;
                _usageFlags |= ImageParameterUsageFlags.ThumbnailIndex;
            }
        }
        public UInt32 Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                _usageFlags |= ImageParameterUsageFlags.Width;
            }
        }
        public UInt32 Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                _usageFlags |= ImageParameterUsageFlags.Height;
            }
        }
        public ScaleAlgorithm ScalingAlgorithm
        {
            get
            {
                return _algorithm;
            }
            set
            {
                _algorithm = value;
                _usageFlags |= ImageParameterUsageFlags.ScalingAlgorithm;
            }
        }
        public GrabOptions GrabOptions
        {
            get
            {
                return _grabOptions;
            }
            set
            {
                _grabOptions = value;
                _usageFlags |= ImageParameterUsageFlags.GrabOptions;
            }
        }
        /// <summary>
        /// Has no setter: bits are added only through the property setters.
        /// </summary>
        public ImageParameterUsageFlags ParameterUsage
        {
            get
            {
                return _usageFlags;
            }
        }
        public MTime MarkIn
        {
            get
            {
                return _markIn;
            }
            set
            {
                _markIn = value;
                _usageFlags |= ImageParameterUsageFlags.MarkIn;
            }
        }
        public MTime MarkOut
        {
            get
            {
                return _markOut;
            }
            set
            {
                _markOut = value;
                _usageFlags |= ImageParameterUsageFlags.MarkOut;
            }
        }

        public bool NoTopFilter
        {
            get
            {
                return _noTopFilter;
            }
            set
            {
                _noTopFilter = value;
                _usageFlags |= ImageParameterUsageFlags.NoTopFilter;
            }
        }

        public bool DontKeepAspect
        {
            get
            {
                return _dontKeepAspect;
            }
            set
            {
                _dontKeepAspect = value;
                _usageFlags |= ImageParameterUsageFlags.DontKeepAspect;
            }
        }
        public bool SquarePixels
        {
            get
            {
                return _squarePixels;
            }
            set
            {
                _squarePixels = value;
                _usageFlags |= ImageParameterUsageFlags.SquarePixels;
            }
        }
        public UInt32 TrackIndex
        {
            get
            {
                return _trackIndex;
            }
            set
            {
                _trackIndex = value;
                _usageFlags |= ImageParameterUsageFlags.TrackIndex;
            }
        }

        public UInt32 ClipIndex
        {
            get
            {
                return _clipIndex;
            }
            set
            {
                _clipIndex = value;
                _usageFlags |= ImageParameterUsageFlags.ClipIndex;
            }
        }
		
		/// <summary>
		/// Inverted on both sides: setting Force2D = false stores _notforce2D = true and still
		/// marks the Force2D bit.
		/// </summary>
		public bool Force2D
        {
            get
            {
                return !_notforce2D;
            }
            set
            {
                _notforce2D = !value;
                _usageFlags |= ImageParameterUsageFlags.Force2D;
            }
        }

        /// <summary>
        /// Prints the raw fields, so the last value is the inverted Force2D flag, matching its
        /// label.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ImageParams: Pos:{0}, W/H: {1}/{2}, Scale:{3}, Grab:{4}, Flags:{5}, MI/MO:{6}/{7}, TIdx:{8}, NoKeepAsp:{9}, NoTopFilter:{10}, SquarePixels:{11}, TrackIndex:{12}, ClipIndex:{13}, not Force2D {14}",
                _position.ToString(), _width, _height, _algorithm.ToString(), _grabOptions.ToString(), _usageFlags.ToString(), _markIn, _markOut, 
                _thumbnailIndex, _dontKeepAspect, _noTopFilter, _squarePixels, _trackIndex, _clipIndex, _notforce2D);
        }
    }
}
