using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Raised by Model.Shutdown through the ShuttingDown event. Derived models add their own fields.
    /// </summary>
    public class ModelShuttingDownEventArgs : EventArgs
    {
    }
}
