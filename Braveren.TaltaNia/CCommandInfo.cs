/*
 * Holds a command control together with a level and a name, all set once in the constructor and
 * exposed only through getters.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	public class CCommandInfo
	{
		private int		 _level;
		private string      _name;
		private ICommandControl _command;

		public CCommandInfo(int level, string name, ICommandControl command)
		{
			_level = level;
			_name = name;
			_command = command;
		}

		public int Level
		{
			get { return _level; }
		}

		public string Name
		{
			get { return _name; }
		}

		public ICommandControl Command
		{
			get { return _command; }
		}
	}
}
