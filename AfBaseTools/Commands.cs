using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	/// <summary>
	/// An undoable operation, created through ICommandRegistry and run by an ICommandSequence.
	/// </summary>
	public interface ICommand
	{
		string Name { get; }

		/// <summary>
		/// A simulated (preview) run is not recorded for undo.
		/// </summary>
		bool Simulate { get; set; }

		bool CanDo();

		/// <summary>
		/// Checksum of the command's parameters; two previews with the same checksum do the same.
		/// </summary>
		bool CalculateCRC(out uint crc);
	}

	/// <summary>
	/// The side of a command that the command sequence and its executers drive.
	/// </summary>
	public interface ICommandControl
	{
		string Name { get; }
		string UniqueName { get; }
		string Description { get; }
		bool Simulate { get; }
		ICommandInfo CustomCommandInfo { get; }

		/// <summary>
		/// The command that reverts a simulation of this command.
		/// </summary>
		ICommand CancelSimulationCommand { get; }

		bool IsPurged { get; }
		bool SubCommand { get; }
		bool IsWindable { get; }

		/// <summary>
		/// Time in milliseconds (GBTools.GetTime) at which the command was handed to a sequence.
		/// </summary>
		double TriggerTime { get; set; }

		bool ProvidesProgress { get; }
		event EventHandler<CommandExecutionProgressedEventArgs> Progress;

		bool QuerySuccess();
		ICommandError GetExecutionError();
		Dictionary<Type, object> GetAttachments();

		void Prologue();
		void Do();
		void Undo();
		void Redo();
		void Epilogue();
	}

	/// <summary>
	/// What a command reports about itself to the listeners of a sequence.
	/// </summary>
	public interface ICommandInfo
	{
		Type CommandType { get; }
		bool Simulate { get; }
		bool Success { get; }
		CommandExecutionMode ExecutionMode { get; }
	}

	public enum CommandExecutionMode
	{
		Execute,
		QueryAndExecute,
		Undo,
		Redo
	}

	/// <summary>
	/// Error state of a failed command, handed to the ICommandErrorHandlers.
	/// </summary>
	public interface ICommandError
	{
	}

	public interface ICommandErrorHandler
	{
		/// <summary>
		/// True when the handler has dealt with the error, so no further handler is asked.
		/// </summary>
		bool Process(ICommandError error);
	}

	/// <summary>
	/// Raises the notifications of a command sequence on the thread the owner wants them on.
	/// </summary>
	public interface ICommandNotificationDispatcher
	{
		void BeginInvoke(Delegate d, object a, object b);
	}

	/// <summary>
	/// Describes one undo or redo step.
	/// </summary>
	public interface IWindInfo
	{
		string Name { get; }
		string Description { get; }
	}

	/// <summary>
	/// Creates commands from the command classes registered with it.
	/// </summary>
	public interface ICommandRegistry
	{
		bool RegisterCommandClass(Type T);
		bool UnRegisterCommandClass(Type T);
		T CreateCommand<T>() where T : class, ICommand;
	}

	/// <summary>
	/// Runs commands and keeps their undo/redo history.
	/// </summary>
	public interface ICommandSequence
	{
		event EventHandler<CommandExecutingEventArgs> CommandExecuting;
		event EventHandler<CommandExecutionProgressedEventArgs> CommandExecutionProgressed;
		event EventHandler<CommandExecutedEventArgs> CommandExecuted;

		uint UndoCount { get; }
		uint RedoCount { get; }
		uint Version { get; }

		bool Execute(ICommand cmd);
		IAsyncResult ExecuteAsync(ICommand cmd, AsyncCallback callback = null, object state = null);
		bool CancelSimulation();
		IAsyncResult CancelSimulationAsync(AsyncCallback callback, object state);
		void ResetSimulate();

		/// <summary>
		/// Undoes (negative) or redoes (positive) that many steps.
		/// </summary>
		bool Wind(int relativeSteps);
		bool UndoAll();
		void ResetRedo();
		IWindInfo QueryWindInfo(int relativeSteps);

		bool TryLockContext(ICommand cmd, int timeout = 0);
		void UnlockContext();
		bool Wait(int timeoutMiliseconds);

		void RegisterErrorHandler(ICommandErrorHandler errorHandler);
		void UnregisterErrorHandler(ICommandErrorHandler errorHandler);

		/// <summary>
		/// A sequence one level deeper that shares this sequence's history.
		/// </summary>
		ICommandSequence CreateCommandSubSequence(string name);
	}

	/// <summary>
	/// Creates the command sequences.
	/// </summary>
	public interface ICommandSequenceManager
	{
		ICommandSequence CreateCommandSequence(CommandContext context, string name);
		ICommandSequence CreateCommandSequence(string name, ICommandNotificationDispatcher dispatcher);
		ICommandSequence CreateCommandSequence(string name, bool handleCommandErrors, ICommandNotificationDispatcher dispatcher);
	}
}
