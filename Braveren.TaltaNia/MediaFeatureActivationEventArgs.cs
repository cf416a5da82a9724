using System;

namespace Braveren.TaltaNia
{
    public class MediaFeatureActivationEventArgs : EventArgs
    {        
        /// <summary>
        /// The feature Id
        /// </summary>
        public uint FeatureId = 0;
     }
}
