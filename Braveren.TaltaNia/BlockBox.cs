/*
 * Declares a job callback that reports start, progress, end or error, and whose out flag Cancel is
 * set by the receiver.
 */
using System;

namespace Braveren.TaltaNia
{
    public enum BBToDo
    {
        BB_Start = 1,
        BB_Progress = 2,
        BB_End = 3,
        BB_Error = 4
    }

    public delegate void BlockBox(BBToDo eToDo, int JobID, float Progress, out bool Cancel);
}
