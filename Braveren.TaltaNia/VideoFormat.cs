using System;

namespace Braveren.TaltaNia
{
    // *******************************************************************************************************
    /// <summary>
    /// Represents an immutable video format.
    /// </summary>
    /// <remarks>
    /// <para>
    /// If a pixel distance is Null it is implied that the correct distance has to be calculated by the caller
    /// in his specific context (NTSC, PAL are different but the structure can not provide this context).
    /// </para>
    /// <para>
    /// If a pixel distance is set to Zero it is implied that the correct distance might be taken from the distances of
    /// <see cref="VideoFormat.PixelX"/> and <see cref="VideoFormat.PixelY"/>.
    /// </para>
    /// </remarks>
    [Serializable]
    public struct VideoFormat
    {

        /// <summary>
        /// Distance of pixels in X direction in relation to each other, measured in smallest units. The value might be ZERO or NULL.
        /// </summary>
        public System.Nullable<UInt32> PixelX;

        /// <summary>
        /// Distance of pixels in Y direction in relation to each other, measured in smallest units. The value might be ZERO or NULL.
        /// </summary>
        public System.Nullable<UInt32> PixelY;

        /// <summary>
        /// Reciprocal distance ratio of horizontal vs vertical distance between pixels in relation to each other,
        /// measured in smallest units. "Horizontal distance * PixelAspect = vertical distance".
        /// The value might be ZERO (set implicitly) or NULL.
        /// </summary>
        public System.Nullable<double> PixelAspect;

        /// <summary>
        /// The length of an individual video frame.
        /// </summary>
        public MTime FrameLength;

        /// <summary>
        /// Type of interlaced lines - must be ZERO or NULL for a progressive format
        /// </summary>
        public System.Nullable<InterlacedType> InterlacedType;

        /// <summary>
        /// Stereo flag indication for video: null = N/A
        /// </summary>
        public System.Nullable<StereoscopicType> StereoscopicType;

        /// <summary>
        /// Pixel aspect is compared with a tolerance of 1e-5, so 1.0 and 1.000005 are equal. When
        /// either aspect is null, aspect is ignored altogether.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            if (this.GetType() != obj.GetType()) { return false; }

            VideoFormat that = (VideoFormat)obj;

            double pixelAspectDelta = 0.0;
            const double pixelAspectEpsilon = 0.00001;
            if (PixelAspect.HasValue && that.PixelAspect.HasValue)
            {
                // Exactly equal values skip the subtraction and leave the delta at 0.
                if (PixelAspect.Value != that.PixelAspect.Value)
                {
                    pixelAspectDelta = Math.Abs(PixelAspect.Value - that.PixelAspect.Value);
                }
            }

            // The other fields must match exactly, and null is not the same as zero.
            if (FrameLength == that.FrameLength &&
                InterlacedType == that.InterlacedType &&
                pixelAspectDelta < pixelAspectEpsilon &&
                PixelX == that.PixelX &&
                PixelY == that.PixelY &&
                StereoscopicType == that.StereoscopicType &&
                true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The hash leaves PixelAspect out, as Equals compares it with a tolerance and ignores a null
        /// aspect, so formats that Equals treats as equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return FrameLength.GetHashCode() ^
                InterlacedType.GetHashCode() ^
                PixelX.GetHashCode() ^
                PixelY.GetHashCode() ^
                StereoscopicType.GetHashCode();
        }

        /// <summary>
        /// Goes through Equals and so boxes both values.
        /// </summary>
        public static bool operator ==(VideoFormat videoFormat1, VideoFormat videoFormat2)
        {
            return videoFormat1.Equals(videoFormat2);
        }

        public static bool operator !=(VideoFormat videoFormat1, VideoFormat videoFormat2)
        {
            return !videoFormat1.Equals(videoFormat2);
        }
    }
}
