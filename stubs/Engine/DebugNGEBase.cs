// Stand-in for the native media engine, which is outside this code: its debug view of the native
// objects still alive, which the developer tools dump and watch. The stand-in makes no native
// objects: none is listed and no count changes.
using System;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class DebugNGEBase : IDebugNGEBase
    {
        public string Description
        {
            get { return "DebugNGEBase"; }
        }

        public event EventHandler<NativeObjectCountChangedEventArgs> ObjectCountChanged;

        public string[] GetUnfinalizedNativeObjects()
        {
            return new string[0];
        }
    }
}
