/*
 * Flag set marking support for still files, streams, or both.
 */
using System;

namespace Braveren.TaltaNia
{
    [Flags]
    public enum FileSupportTypes
    {
        None = 0,
        Still = 1,
        Stream = 2,

        Both = Still | Stream,

        Flags = Still | Stream
    }
}
