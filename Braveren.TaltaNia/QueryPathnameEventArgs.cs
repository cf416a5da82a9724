/*
 * Asks handlers for a full path, giving a default name, a default extension and a Save flag;
 * PathName stays null until a handler sets it.
 */
using System;

namespace Braveren.TaltaNia
{
    public class QueryPathnameEventArgs : EventArgs
	{
		private bool	_save;
		private string	_defaultName;
		private string	_defaultExtension;
		private string	_pathName;

		/// <summary>
		/// The extension comes before the name, matching QueryFilenameEventArgs.
		/// </summary>
		public QueryPathnameEventArgs(string  defaultExtension, string defaultName, bool save)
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

		public string PathName
		{
			set
			{
				_pathName = value;
			}
			get
			{
				return _pathName;
			}
		}
    }
}
