using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Lets a handler answer through a public flag that starts false.
    /// </summary>
    public class QueryPreviewEventArgs : EventArgs
    {
        public bool WantPreview;
    }
}
