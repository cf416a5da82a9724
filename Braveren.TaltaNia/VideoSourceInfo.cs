/*
 * Pairs a VideoFormat with the MTime at which its frames start.
 */
using System;

namespace Braveren.TaltaNia
{
    [Serializable]
    public struct VideoSourceInfo
    {
        public VideoFormat VideoFormat;

        public MTime FrameStart;
    }
}
