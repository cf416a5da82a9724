using System.Collections.Generic;

namespace Braveren.TaltaNia
{

    /// <summary>
    /// Represents a Path (of IDs) that is used to find a collection (1st ID) in a collection (2nd ID) etc.
    /// </summary>
    public class CollectionIDPath : List <uint>
    {
        /// <summary>
        /// Order matters: the first ID names the outer collection and each later ID a collection
        /// inside the one before it. An empty path holds no IDs.
        /// </summary>
        public CollectionIDPath(): base ()
        {
        }
    }
}
