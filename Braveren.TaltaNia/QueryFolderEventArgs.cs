/*
 * Asks handlers for a folder, with a Save flag; Folder stays null until a handler sets it.
 */
using System;

namespace Braveren.TaltaNia
{
	public class QueryFolderEventArgs : EventArgs
	{
		private bool	_save;
		private string	_folder;

		public QueryFolderEventArgs(bool save)
		{
			_save = save;
		}

		public bool Save
		{
			get
			{
				return _save;
			}
		}
		public string Folder
		{
			set
			{
				_folder = value;
			}
			get
			{
				return _folder;
			}
		}
	}
}
