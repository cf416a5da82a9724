/*
 * Concrete CommandWindedEventArgs that CCommandSubSequence.OnCommandWinded creates with no
 * arguments; it has no fields and only overrides Version, Success and Info.
 */
using System;

using Braveren.AppFramework ;

namespace Braveren.TaltaNia
{
    public class CCommandWindedEventArgs : CommandWindedEventArgs
    {
        #region CommandWindedEventArgs Members

        public override uint Version
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override bool Success
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override IWindInfo Info
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion
    }
}
