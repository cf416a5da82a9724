/*
 * Runs each notification delegate synchronously on the calling thread through DynamicInvoke,
 * passing both arguments.
 */
using System;

namespace Braveren.TaltaNia
{
	#region Delegate Dispatcher

	internal class DefCommandNotificationDispatcher : Braveren.AppFramework.ICommandNotificationDispatcher
	{
		public void BeginInvoke(Delegate d, object a, object b)
		{
			d.DynamicInvoke(a, b);
		}
	}
	#endregion
}
