/*
 * Creates command sequences and keeps at most one live sequence per CommandContext. Context-bound
 * sequences are held through weak references, so the manager does not keep them alive, and a
 * collected one is dropped on the next lookup. Named sequences get CommandContext.Empty and are
 * not recorded. The shorter overloads forward to the four-argument forms, with handleCommandErrors
 * defaulting to false and the dispatcher to null.
 */
using System;
using System.Collections.Generic;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	internal class CCommandSequenceManager : ICommandSequenceManager, IPublicInterface
	{
		#region Fields
		private Dictionary<CommandContext, WeakReference> _contextCommandSequences = new Dictionary<CommandContext, WeakReference>();
		private Dictionary<string, WeakReference> _namedCommandSequences = new Dictionary<string, WeakReference>();
		#endregion

		public string Description
		{
			get { return "Command Sequence"; }
		}

		#region Command Sequences
		public ICommandSequence CreateCommandSequence(CommandContext context, string name)
		{
			// The cast makes the null bind to the dispatcher overload.
			return CreateCommandSequence(context, name, (ICommandNotificationDispatcher)null);
		}

		public ICommandSequence CreateCommandSequence(CommandContext context, string name, bool handleCommandErrors)
		{
			return CreateCommandSequence(context, name, handleCommandErrors, null);
		}

		public ICommandSequence CreateCommandSequence(CommandContext context, string name, ICommandNotificationDispatcher dispatcher)
		{
			return this.CreateCommandSequence(context, name, false, dispatcher);
		}
		
		public ICommandSequence CreateCommandSequence(CommandContext context, string name, bool handleCommandErrors, ICommandNotificationDispatcher dispatcher)
		{
			// The check and the add run under one lock, so two callers cannot both create a
			// sequence for the same context; the nested lock taken in GetCommandSequence is
			// allowed because Monitor locks are re-entrant on the same thread.
			lock (_contextCommandSequences)
			{
				ICommandSequence commandSeq = GetCommandSequence(context);
				if (commandSeq != null)
				{
					throw new InvalidOperationException("A command sequence for this context already exists!");
				}

				commandSeq = new CCommandSequence(context, name, handleCommandErrors, dispatcher);
				_contextCommandSequences.Add(context, new WeakReference(commandSeq));
				return commandSeq;
			}
		}
		
		public ICommandSequence GetCommandSequence(CommandContext context)
		{
			lock (_contextCommandSequences)
			{
				WeakReference target;
				if (!_contextCommandSequences.TryGetValue(context, out target))
				{
					return null;
				}

				// A null target means the sequence was collected; removing its entry here lets a
				// later CreateCommandSequence add the context again instead of failing on a
				// duplicate key.
				ICommandSequence seq = (ICommandSequence)(target.Target);
				if (seq == null)
				{
					_contextCommandSequences.Remove(context);                
				}
				return seq;
			}
		}

		public ICommandSequence CreateCommandSequence(string name)
		{
			return CreateCommandSequence(name, (ICommandNotificationDispatcher)null);
		}
		
		public ICommandSequence CreateCommandSequence(string name, bool handleCommandErrors)
		{
			return CreateCommandSequence(name, handleCommandErrors, null);
		}

		public ICommandSequence CreateCommandSequence(string name, ICommandNotificationDispatcher dispatcher)
		{
			return this.CreateCommandSequence(name, false, dispatcher);
		}

		public ICommandSequence CreateCommandSequence(string name, bool handleCommandErrors, ICommandNotificationDispatcher dispatcher)
		{
			lock (_namedCommandSequences)
			{
				// Nothing is stored, so GetCommandSequence cannot find this sequence, and repeated
				// names yield separate sequences.
				return new CCommandSequence(CommandContext.Empty, name, handleCommandErrors, dispatcher);
			}
		}
		#endregion
	}
}
