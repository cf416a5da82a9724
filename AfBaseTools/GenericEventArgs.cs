using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// Event arguments that carry one value.
	/// </summary>
	public class GenericEventArgs<T> : EventArgs
	{
		public T value;

		public GenericEventArgs(T value)
		{
			this.value = value;
		}
	}
}
