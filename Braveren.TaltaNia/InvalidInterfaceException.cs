using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The exception that is thrown when a requested interface cannot be retrieved.
    /// </summary>
    public class InvalidInterfaceException : System.Exception
    {
        /// <summary>
        /// Carries no message or inner exception; the type alone tells the failure.
        /// </summary>
        public InvalidInterfaceException()
        {
        }
    }
}
