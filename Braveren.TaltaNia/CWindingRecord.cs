/*
 * Holds a level, a name, an explicit flag and a memory stream, all set once in the constructor;
 * the getter returns the same stream object that was passed in, so its contents and position are
 * shared with the caller.
 */
using System.IO;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	internal class CWindingRecord
	{
		private int         _level;
		private string      _name;
		private MemoryStream _memoryStream;
		private bool            _isExplicit;

		public CWindingRecord(int level, string name, MemoryStream memoryStream, bool isExplicit)
		{
			_level = level;
			_name = name;
			_memoryStream = memoryStream;
			_isExplicit = isExplicit;
		}

		public int Level
		{
			get { return _level; }
		}

		public string Name
		{
			get { return _name; }
		}

		public bool IsExplicit
		{
			get { return _isExplicit; }
		}

		public MemoryStream MemoryStream
		{
			get { return _memoryStream; }
		}
	}
}
