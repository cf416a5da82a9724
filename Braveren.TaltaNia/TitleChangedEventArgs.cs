using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    //
    //
    //  information about every changed titler object
    //
    public class TitleChangedInfo
    {
        /// <summary>
        /// Up to three object IDs describe the changed titler object.
        /// </summary>
        public TitlerNotificationTypes  type;
        public TitlerChangeType         ChangeType;
        public int                      ObjectId1;
        public int                      ObjectId2;
        public int                      ObjectId3;

        //needed by ColorChanged notification (specifies which color was changed)
        public string                   Parameter;
    }

    /// <summary>
    /// Subclasses decide how the changed-object list is filled.
    /// </summary>
    public abstract class TitleChangedEventArgs : EventArgs
    {
        //object id collection ->  have function to fill ids
        public abstract IList<TitleChangedInfo> ChangedObjectIds { get; }

        protected TitleChangedEventArgs() : base ()
        {}
    }
}
