/*
 * Supplies a fixed set of frame-rate presets as rate-over-scale pairs, built lazily on the first
 * call to GetFrameRatePresetList and cached in a static list. FindPreset matches presets by their
 * formatted text, which FrameRateString produces from FrameRate.
 */
using System;
using System.Collections.Generic;

namespace Braveren.NGStudio.Api
{
    [Serializable]
    public class FrameRatePreset
    {
        const int Rate_50 = 50;
        const int Scale_50 = 1;
        const int Rate_25 = 25;
        const int Scale_25 = 1;
        const int Rate_24 = 24;
        const int Scale_24 = 1;

        const int Rate_29_97 = 30000;
        const int Scale_29_97 = 1001;
        const int Rate_59_94 = 60000;
        const int Scale_59_94 = 1001;

        private static List<FrameRatePreset> _frameRateList;

        /// <summary>
        /// Returns the cached list itself, so every caller shares the same preset instances and any
        /// change to their Rate or Scale is seen by all.
        /// </summary>
        public static IEnumerable<FrameRatePreset> GetFrameRatePresetList()
        {
            if (_frameRateList == null)
            {
                _frameRateList = new List<FrameRatePreset>();

                //Pal:
                _frameRateList.Add(new FrameRatePreset(Rate_25, Scale_25));
                _frameRateList.Add(new FrameRatePreset(Rate_50, Scale_50));

                //Ntsc:
                _frameRateList.Add(new FrameRatePreset(Rate_24, Scale_24));
                _frameRateList.Add(new FrameRatePreset(Rate_29_97, Scale_29_97));
                _frameRateList.Add(new FrameRatePreset(Rate_59_94, Scale_59_94));
            }

            return _frameRateList;
        }

        /// <summary>
        /// Linear search returning the first preset whose text equals the argument exactly, or
        /// null. For example, "25" finds 25/1, while "25.0" finds nothing.
        /// </summary>
        public static FrameRatePreset FindPreset(string frameRateString)
        {
            foreach (var frp in GetFrameRatePresetList())
            {
                if (frp.FrameRateString == frameRateString)
                {
                    return frp;
                }
            }

            return null;
        }

        public int Rate { get; set; }
        public int Scale { get; set; }

        public double FrameRate
        {
            // A Scale of zero gives Infinity, or NaN when Rate is also zero, rather than an
            // exception, because the division is in double.
            get { return (double)Rate / (double)Scale; }
        }

        public string FrameRateString
        {
            // Formats with up to two decimals using the current culture: 24/1 gives "24", and
            // 30000/1001 gives "29.97", or "29,97" where the separator is a comma.
            get { return String.Format("{0:0.##}", FrameRate); }
        }

        public FrameRatePreset(int rate, int scale)
        {
            Rate = rate;
            Scale = scale;
        }

        public override string ToString()
        {
            return FrameRateString;
        }
    }
}
