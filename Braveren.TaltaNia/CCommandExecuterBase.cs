/*
 * Declares the contracts between a command sequence and the thread-backed object that runs its
 * commands. ICommandExecuter lists the operations, which come in async and blocking variants.
 * ICommandExecuterControl holds the executer's configuration and two parallel sets of per-call
 * state. ICommandExecuterEvent exposes weak events that consumers such as CCommandSubSequence
 * subscribe to.
 */
using System;

using Braveren.AppFramework ;
using System.Windows.Threading;

namespace Braveren.TaltaNia
{
	/// <summary>
	/// These two delegate types are passed, as a pair, to every run, undo, redo and cancel
	/// operation of ICommandExecuter.
	/// </summary>
	public delegate void CommandProcessedCallback( CCommandInfo commandInfo );
	public delegate void ContextUnlockCallback();

	internal interface ICommandExecuter
	{
		/// <summary>
		/// The async variants also take the ExecutionAsyncResult to complete and an AsyncCallback,
		/// on top of the two delegates that every variant takes.
		/// </summary>
		void ExecuteAsync( CCommandInfo         commandInfo ,
						   ExecutionAsyncResult result ,
						   AsyncCallback        callback ,
                           CommandProcessedCallback commandProcessed ,
                           ContextUnlockCallback contextUnlock);

        void Execute(      CCommandInfo         commandInfo ,
                           CommandProcessedCallback commandProcessed ,
                           ContextUnlockCallback contextUnlock);

        void UndoAsync(    CCommandInfo         commandInfo ,
                           ExecutionAsyncResult result ,
                           AsyncCallback        callback ,
                           CommandProcessedCallback commandProcessed ,
                           ContextUnlockCallback contextUnlock);

        void RedoAsync(    CCommandInfo         commandInfo ,
                           ExecutionAsyncResult result ,
                           AsyncCallback        callback ,
                           CommandProcessedCallback commandProcessed ,
                           ContextUnlockCallback contextUnlock) ;

		bool Wait( int timeoutMiliseconds ) ;


        /// <summary>
        /// Cancelling a simulation takes no CCommandInfo, so the executer cannot be told which
        /// command to cancel.
        /// </summary>
        void CancelSimulationAsync(ExecutionAsyncResult result ,
                                    AsyncCallback callback ,
                                    CommandProcessedCallback commandProcessed,
                                    ContextUnlockCallback contextUnlock);

        void CancelSimulation(     CommandProcessedCallback commandProcessed , 
                                   ContextUnlockCallback contextUnlock ) ;


        int executionThreadId { get; }

    }

    internal interface ICommandExecuterControl
    {
        void SetWorker(CCommandExecuterWorker worker);

        #region Used to create command executer
        String name { get; set; }
        bool canUpdateCommand { get; set; }
        CommandExecutionMode cmdExecMode { get; set; }
        #endregion
        #region Used for immediate command execution or to store action executer states
        /// <summary>
        /// Each member here matches one parameter of ExecuteAsync, so the parameters of a single
        /// call can be stored together.
        /// </summary>
        CCommandInfo commandInfo { get; set; }
        ExecutionAsyncResult asyncResult { get; set; }
        AsyncCallback callback { get; set; }
        CommandProcessedCallback commandProcessed { get; set; }
        ContextUnlockCallback contextUnlock { get; set; }
        #endregion
        #region Used for queueing actions in action thread queue
        /// <summary>
        /// The Cue members repeat the current-slot members one for one; cueLock is typed object, so
        /// it can serve as a Monitor lock target guarding them.
        /// </summary>
        object cueLock { get; set; }
        CCommandInfo commandInfoCue { get; set; }
        ExecutionAsyncResult asyncResultCue { get; set; }
        AsyncCallback callbackCue { get; set; }
        CommandProcessedCallback commandProcessedCue { get; set; }
        ContextUnlockCallback contextUnlockCue { get; set; }
        #endregion
    }

	internal interface ICommandExecuterEvent
	{
		/// <summary>
		/// CCommandSubSequence adds itself to all three events with +=, so any executer handed to
		/// it must implement this interface with these properties set.
		/// </summary>
		WeakEvent<CommandExecutingEventArgs>          commandExecuting { get; set; }
		WeakEvent<CommandExecutionProgressedEventArgs> commandExecutionProgressed { get; set; }
		WeakEvent<CommandExecutedEventArgs>           commandExecuted { get; set; }
	}
}
