/*
 * A debug service that raises an event carrying a class name and count when native object counts
 * change. It also lists the class names of native objects not yet finalized.
 */
using System;

namespace Braveren.TaltaNia
{
    public class NativeObjectCountChangedEventArgs : EventArgs
    {
        public string ClassName;
        public int Count;
    }

    public interface IDebugNGEBase : Braveren.AppFramework.IPublicInterface
    {
        event EventHandler<NativeObjectCountChangedEventArgs> ObjectCountChanged;

        // returns full class Names of unfinalized  native objects
        string[] GetUnfinalizedNativeObjects();

    }
}
