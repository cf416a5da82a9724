using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Tells which of the lists a container holds changed, how, and at which index.
    /// </summary>
    public class ContainedCollectionChangedEventArgs : EventArgs
    {
        public ContainedCollectionChangedEventArgs(ContainedCollectionChangedAction action, object collection, int position)
        {
            Action = action;
            Collection = collection;
            Position = position;
        }

        public ContainedCollectionChangedAction Action { get; private set; }
        public object Collection { get; private set; }
        public int Position { get; private set; }
    }
}
