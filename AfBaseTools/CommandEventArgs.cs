/*
 * Declares abstract event-argument shapes for a command sequence's notifications: before, during
 * and after a command executes, and before, during and after an undo or redo step. Each fixes only
 * what a handler can read and leaves the values to a subclass.
 */
using System;

namespace Braveren.AppFramework
{
	public abstract class CommandExecutingEventArgs : EventArgs
	{
		public abstract ICommandInfo CustomCommandInfo { get; }
		/// <summary>
		/// Attachments are looked up by type; what comes back for a type with no attachment is
		/// decided by the implementing subclass.
		/// </summary>
		public abstract T GetAttachment<T>();
	}

	public abstract class CommandExecutionProgressedEventArgs : EventArgs
	{
		/// <summary>
		/// Completion from 0 to 1.
		/// </summary>
		public abstract double Progress { get; }
		public abstract ICommandInfo CustomCommandInfo { get; }
		public abstract T GetAttachment<T>();
	}

	public abstract class CommandExecutedEventArgs : EventArgs
	{
		public abstract uint Version { get; }
		public abstract bool ExecutionSuccess { get; }
		public abstract ICommandInfo CustomCommandInfo { get; }
		public abstract T GetAttachment<T>();
	}

	public abstract class CommandWindingEventArgs : EventArgs
	{
		public abstract IWindInfo Info { get; }
	}

	public abstract class CommandWindingProgressedEventArgs : EventArgs
	{
		public abstract double Progress { get; }
	}

	public abstract class CommandWindedEventArgs : EventArgs
	{
		public abstract uint Version { get; }
		public abstract bool Success { get; }
		public abstract IWindInfo Info { get; }
	}
}
