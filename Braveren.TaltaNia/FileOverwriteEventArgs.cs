/*
 * Asks handlers whether a named file may be overwritten; Overwrite stays false unless a handler
 * sets it true.
 */
using System;

namespace Braveren.TaltaNia
{
	public class FileOverwriteEventArgs : EventArgs
	{
		private string _fileName;

		public FileOverwriteEventArgs(string fileName)
		{
			_fileName = fileName;
			Overwrite = false;
		}

		public string FileName
		{
			get
			{
				return _fileName;
			}
		}

		public bool Overwrite 
		{
			set;
			get;
		}
    }
}
