using System;

namespace Braveren.TaltaNia
{
    // *******************************************************************************************************
    /// <summary>
    /// Represents an immutable audio format.
    /// </summary>
	[Serializable]
    public struct AudioFormat
    {
        /// <summary>
        /// Type of audio - must be ZERO or NULL
        /// </summary>
        public System.Nullable<AudioType> AudioType;

        /// <summary>
        /// Samples per second
        /// </summary>
        public System.Nullable<UInt32> SamplesPerSecond;

        /// <summary>
        /// Describes the channel routings - must be ZERO or NULL
        /// </summary>
        public System.Nullable<Routings> Channels;

        /// <summary>
        /// Two formats are equal only when all three nullable fields match exactly; null matches
        /// only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            AudioFormat that = (AudioFormat)obj;

            if (AudioType == that.AudioType &&
                SamplesPerSecond == that.SamplesPerSecond &&
                Channels == that.Channels)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return AudioType.GetHashCode() ^
                SamplesPerSecond.GetHashCode() ^
                Channels.GetHashCode();
        }

        public static bool operator ==(AudioFormat audioFormat1, AudioFormat audioFormat2)
        {
            return audioFormat1.Equals(audioFormat2);
        }

        public static bool operator !=(AudioFormat audioFormat1, AudioFormat audioFormat2)
        {
            return !audioFormat1.Equals(audioFormat2);
        }
    }
}
