using System.Collections.Generic;
using System.Linq;

namespace Braveren.AppFramework
{
	/// <summary>
	/// The set of objects a command works on. Command sequences lock contexts so that commands on
	/// overlapping sets do not run at once; the empty context never blocks.
	/// </summary>
	public sealed class CommandContext
	{
		public static readonly CommandContext Empty = new CommandContext();

		private readonly HashSet<object> _members;

		public CommandContext(params object[] members)
		{
			_members = new HashSet<object>(members);
		}

		public bool IsEmpty
		{
			get { return _members.Count == 0; }
		}

		/// <summary>
		/// True when both contexts share at least one object.
		/// </summary>
		public bool Overlaps(CommandContext other)
		{
			return _members.Overlaps(other._members);
		}

		public override bool Equals(object obj)
		{
			CommandContext other = obj as CommandContext;
			return other != null && _members.SetEquals(other._members);
		}

		public override int GetHashCode()
		{
			return _members.Aggregate(0, (hash, member) => hash ^ member.GetHashCode());
		}
	}
}
