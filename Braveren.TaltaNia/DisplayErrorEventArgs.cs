/*
 * Carries an error message to handlers either with numeric flags or with a typed error kind, and
 * lets a handler write back a numeric result through MBReturn.
 */
using System;

namespace Braveren.TaltaNia
{
	public class DisplayErrorEventArgs : EventArgs
	{
		private uint						_MBFlags;
		private uint						_MBReturn;
		private string						_text;
		private DisplayErrorType			_errorType;

		/// <summary>
		/// Leaves ErrorType at its default; the other constructor leaves MBFlags at zero.
		/// </summary>
		public DisplayErrorEventArgs(string	text, uint	MBFlags)
		{
			_MBFlags = MBFlags;
			_text = text;
		}

		public DisplayErrorEventArgs(DisplayErrorType errorType, string	text)
		{
			_errorType = errorType;
			_text = text;
		}

		public uint MBReturn
		{
			set
			{
				_MBReturn = value;
			}
			get
			{
				return _MBReturn;
			}
		}

		public string Text
		{
			get
			{
				return _text;
			}
		}

		public uint MBFlags
		{
			get
			{
				return _MBFlags;
			}
		}

		public DisplayErrorType ErrorType
		{
			get
			{
				return _errorType;
			}
		}
    }
}
