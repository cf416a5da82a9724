/*
 * Tells handlers whether an export succeeded, through a flag fixed at construction.
 */
using System;

namespace Braveren.TaltaNia
{
    public class ExportEndedEventArgs : EventArgs
    {
        public ExportEndedEventArgs(bool succeed)
        {
            Succeed = succeed;
        }

        public bool Succeed
        { get; private set; }
    }
}
