/*
 * The four public forms all call Format, which varies only the frame rate and whether a zero hour
 * is left out. Format turns NaN or infinite input into 0 and splits off the sign. It then takes
 * whole seconds and frames from the absolute value and builds the text with the invariant culture.
 */
using System;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Formats times given in seconds: "h:mm:ss", and with a frame rate "h:mm:ss.ff" where ff is
    /// the frame within the second. The S forms leave out a zero hour ("m:ss", "m:ss.ff").
    /// Negative times are shown with a leading minus.
    /// </summary>
    public static class TimeStringFormatter
    {
        public static string SecondsToTimeString(double seconds)
        {
            return Format(seconds, 0, false);
        }

        public static string SecondsToTimeStringS(double seconds)
        {
            return Format(seconds, 0, true);
        }

        public static string SecondsToTimeStringWithFrames(double seconds, double frameRate)
        {
            return Format(seconds, frameRate, false);
        }

        public static string SecondsToTimeStringWithFramesS(double seconds, double frameRate)
        {
            return Format(seconds, frameRate, true);
        }

        private static string Format(double seconds, double frameRate, bool shortForm)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
            {
                seconds = 0;
            }

            string sign = seconds < 0 ? "-" : "";
            seconds = Math.Abs(seconds);

            // The 1e-9 nudge makes a sum such as 2.9999999999 count as 3 whole seconds instead of
            // 2.
            long wholeSeconds = (long)Math.Floor(seconds + 1e-9);
            int frames = 0;
            if (frameRate > 0)
            {
                // Frames are truncated and clamped to the last frame of the second. At 29.97 fps,
                // 0.999 s gives 29.94, which becomes frame 29, and ceil(29.97) - 1 also caps
                // frames at 29.
                frames = (int)((seconds - wholeSeconds) * frameRate + 1e-3);
                int maxFrame = (int)Math.Ceiling(frameRate) - 1;
                if (frames > maxFrame)
                {
                    frames = maxFrame;
                }
            }

            // Hours are not wrapped at 24. For example, 3725 s gives "1:02:05", and in the short
            // form 125 s gives "2:05".
            long hours = wholeSeconds / 3600;
            long minutes = wholeSeconds / 60 % 60;
            long secs = wholeSeconds % 60;

            string text = shortForm && hours == 0
                ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", minutes, secs)
                : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", hours, minutes, secs);
            if (frameRate > 0)
            {
                text += string.Format(CultureInfo.InvariantCulture, ".{0:00}", frames);
            }
            return sign + text;
        }
    }
}
