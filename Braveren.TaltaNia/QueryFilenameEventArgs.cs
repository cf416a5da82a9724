/*
 * Asks handlers for a file name, giving a default name, a default extension and a Save flag;
 * FileName stays null until a handler sets it.
 */
using System;

namespace Braveren.TaltaNia
{
	public class QueryFilenameEventArgs : EventArgs
	{
        private bool	_save;
		private string	_defaultName;
		private string	_defaultExtension;
        private string  _fileName;

		/// <summary>
		/// The extension comes before the name in the argument list.
		/// </summary>
		public QueryFilenameEventArgs(string  defaultExtension, string defaultName, bool save)
		{
			_save = save;
			_defaultName = defaultName;
			_defaultExtension = defaultExtension;
		}

		public string DefaultName
		{
			get
			{
				return _defaultName;
			}
		}

		public string DefaultExtension
		{
			get
			{
				return _defaultExtension;
			}
		}

		public bool Save
		{
			get
			{
				return _save;
			}
		}
		public string FileName
		{
			set
			{
				_fileName = value;
			}
			get
			{
				return _fileName;
			}
		}
    }
}
