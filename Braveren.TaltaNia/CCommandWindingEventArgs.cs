/*
 * Concrete CommandWindingEventArgs that CCommandSubSequence.OnCommandWinding creates without
 * arguments.
 */
using System;

using Braveren.AppFramework ;

namespace Braveren.TaltaNia
{
    public class CCommandWindingEventArgs : CommandWindingEventArgs
    {
        public override IWindInfo Info
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }
    }
}
