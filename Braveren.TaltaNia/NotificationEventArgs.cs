/*
 * Passes a read-only parameter string and description to handlers; the constructor takes the
 * parameter first.
 */
using System;

namespace Braveren.TaltaNia
{
    public class NotificationEventArgs : EventArgs
	{
        public NotificationEventArgs (string param, string description)
		{
			Description = description;
			Param = param;
		}

        public string Description    { get; private set;}
        public string Param          { get; private set;}
	}
}
