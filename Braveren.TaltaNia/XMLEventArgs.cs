/*
 * Passes an XML argument string to handlers and lets one return an XML string through XMLReturn,
 * which starts null.
 */
using System;

namespace Braveren.TaltaNia
{
	public class XMLEventArgs : EventArgs
	{
		private string _Arguments;
		private string _Return;

		public XMLEventArgs(string arguments)
		{
			_Arguments = arguments;
		}

		public string XMLArguments
		{
			get
			{
				return _Arguments;
			}
		}

		public string XMLReturn
		{
			set
			{
				_Return = value;
			}
			get
			{
				return _Return;
			}
		}
	}
}
