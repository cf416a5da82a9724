/*
 * Runs, undoes and redoes commands through a CCommandExecuterWorker while keeping track of a
 * simulation session. The first simulate command opens the session and records its command type
 * and its cancel command; later simulate commands with an unchanged CRC are skipped, and a command
 * of another type cancels the session first. Execute and ExecuteAsync pass through PreExecute
 * before the worker gets the command, and undo and redo are refused while a session is open. The
 * worker reads and writes the current-command properties and a second "Cue" set, and the executer
 * passes itself to every worker call.
 */
using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
  public class CCommandExecuter : ICommandExecuterControl, ICommandExecuter, ICommandExecuterEvent
  {
    #region Construction/Destruction

    /// <summary>
    /// The name is used only in the text of the exceptions this class throws.
    /// </summary>
    public CCommandExecuter(string name)
    {
      _name = name;
    }

    #endregion Construction/Destruction

    #region Public interface
    public void SetWorker(CCommandExecuterWorker worker)
    {
      _worker = worker;
    }

    #endregion Public interface

    #region Execute Commands

    /// <summary>
    /// Returns false when the command should be skipped, and otherwise updates the simulation state
    /// before the command runs. Order matters: a change of command type cancels the open simulation
    /// first, so the CRC filter below only compares commands of the simulated type.
    /// </summary>
    private bool PreExecute(CCommandInfo commandInfo,
        CommandProcessedCallback commandProcessed,
        ContextUnlockCallback contextUnlock)
    {
      if (_simulationInProgress &&
        _simulationCommandType != commandInfo.Command.CustomCommandInfo.CommandType)
      {
        // Cancel the simulation if a different type of command is executed
        CancelSimulation(commandProcessed, contextUnlock);
      }

      // crc stays uint.MaxValue whenever the CRC is not calculated, for example when no simulation
      // is open yet; that value is then what gets stored below.
      uint crc = uint.MaxValue;
      // filtering simulate command
      if (_simulationInProgress &&
          commandInfo.Command.Simulate &&
          _simulationCRC.HasValue &&
          ((ICommand)commandInfo.Command).CalculateCRC(out crc) &&
          crc == _simulationCRC.Value)
      {
        // Example: simulate commands A, B, B of one type: A opens the simulation and stores
        // uint.MaxValue, B's CRC differs so B runs and its CRC is stored, and the second B matches
        // and is skipped here.
        Braveren.AppFramework.DebugLog.Traceln(DebugUser.Users.Commands, DebugLevel.Levels.Verbose,
          "CCommandExecuter ['{0}'] - Skip simulate command '{0}' execution due to CRC filtering", commandInfo.Name);
        return false;
      }
      // This is stored for non-simulate commands too, but the block below clears it when such a
      // command ends a simulation.
      _simulationCRC = crc; // variable reset - next CRC calculation in execute phase

      // Opens a simulation. The command type is kept for the type check above, and the cancel
      // command is wrapped with this command's level and name so that CancelSimulation can run it
      // later.
      if (commandInfo.Command.Simulate && !_simulationInProgress)
      {
        _simulationInProgress = true;
        this._simulationCommandType = commandInfo.Command.CustomCommandInfo.CommandType;
        ICommandControl cancelCommand = commandInfo.Command.CancelSimulationCommand as ICommandControl;
        if (cancelCommand == null)
        {
          // This should never happen
          throw new InvalidOperationException("Error: Command did not return ICommandControl interface for CancelSimulationCommand @CommandExecuter ['"
            + _name + "']\n --> Command: '" + commandInfo.Command.UniqueName + "'\n");
        }
        _cancelSimulationCommandInfo = new CCommandInfo(commandInfo.Level, commandInfo.Name, cancelCommand);
      }
      // A non-simulate command of the simulated type closes the simulation without running the
      // cancel command.
      if (_simulationInProgress && !commandInfo.Command.Simulate)
      {
        _simulationInProgress = false;
        _simulationCRC = null;
      }

      return true;
    }

    /// <summary>
    /// The commandInfo argument is not consulted; only the simulation flag decides.
    /// </summary>
    private bool PreWind(CCommandInfo commandInfo) { if (_simulationInProgress) return false; return true; }

    public void ExecuteAsync(CCommandInfo commandInfo,
        ExecutionAsyncResult result,
        AsyncCallback callback,
        CommandProcessedCallback commandProcessed,
        ContextUnlockCallback contextUnlock)
    {
      // A skipped command still completes result and fires callback and commandProcessed, so
      // waiters are released; contextUnlock is not called on this path.
      if (!PreExecute(commandInfo, commandProcessed, contextUnlock))
      {
        if (result != null) { result.SetCompleted(); }
        if (callback != null) { callback(result); }
        if (commandProcessed != null) { commandProcessed(commandInfo); }
        return;
      }
      _worker.ExecuteAsync(this, commandInfo, result, callback, commandProcessed, contextUnlock);
    }

    public void Execute(CCommandInfo commandInfo,
        CommandProcessedCallback commandProcessed,
        ContextUnlockCallback contextUnlock)
    {
      // On the synchronous path only commandProcessed is signalled for a skipped command.
      if (!PreExecute(commandInfo, commandProcessed, contextUnlock))
      {
        if (commandProcessed != null) { commandProcessed(commandInfo); }
        return;
      }
      _worker.Execute(this, commandInfo, commandProcessed, contextUnlock);
    }

    #endregion Execute Commands

    /// <summary>
    /// Throws when no simulation is open. The flags are cleared before the worker is called, so a
    /// command that arrives later is not treated as part of the simulation.
    /// </summary>
    public void CancelSimulationAsync(ExecutionAsyncResult result,
        AsyncCallback callback,
        CommandProcessedCallback commandProcessed,
        ContextUnlockCallback contextUnlock)
    {
      if (!_simulationInProgress)
      {
        throw new InvalidOperationException("Error: Not in simulation mode. Cannot cancel simulation @CommandExecuter ['"
          + _name + "']\n");
      }

      _simulationInProgress = false;
      _simulationCRC = null;

      // When the stored info carries no command, nothing runs, and this method does not signal
      // result or callback.
      if (_cancelSimulationCommandInfo.Command != null)
      {
        _worker.ExecuteAsync(this, _cancelSimulationCommandInfo, result, callback, commandProcessed, contextUnlock);
      }
    }

    /// <summary>
    /// This synchronous form is also what PreExecute calls when a command of another type arrives
    /// during a simulation.
    /// </summary>
    public void CancelSimulation(CommandProcessedCallback commandProcessed, ContextUnlockCallback contextUnlock)
    {
      if (!_simulationInProgress)
      {
        throw new InvalidOperationException("Error: Not in simulation mode. Cannot cancel simulation @CommandExecuter ['"
          + _name + "']\n");
      }

      _simulationInProgress = false;
      _simulationCRC = null;

      if (_cancelSimulationCommandInfo.Command != null)
      {
        _worker.Execute(this, _cancelSimulationCommandInfo, commandProcessed, contextUnlock);
      }
    }

    #region Undo and Redo

    public void UndoAsync(CCommandInfo commandInfo,
        ExecutionAsyncResult result,
        AsyncCallback callback,
        CommandProcessedCallback commandProcessed,
        ContextUnlockCallback contextUnlock)
    {
      if (PreWind(commandInfo))
      {
        _worker.UndoAsync(this, commandInfo, result, callback, commandProcessed, contextUnlock);
      }
      else
      {
        // The result and callback are signalled here when the wind is refused; commandProcessed
        // is not called, as nothing was undone.
        if (result != null) { result.SetCompleted(); }
        if (callback != null) { callback(result); }
      }
    }

    /// <summary>
    /// The refusal path matches UndoAsync: only result and callback are signalled.
    /// </summary>
    public void RedoAsync(CCommandInfo commandInfo,
        ExecutionAsyncResult result,
        AsyncCallback callback,
        CommandProcessedCallback commandProcessed,
        ContextUnlockCallback contextUnlock)
    {
      if (PreWind(commandInfo))
      {
        _worker.RedoAsync(this, commandInfo, result, callback, commandProcessed, contextUnlock);
      }
      else
      {
        if (result != null) { result.SetCompleted(); }
        if (callback != null) { callback(result); }
      }
    }

    #endregion Undo and Redo

    /// <summary>
    /// Wait and executionThreadId delegate to the worker, which CCommandExecuterPool may give to
    /// several executers, so they reflect that shared worker and not this executer alone.
    /// </summary>
    public bool Wait(int timeoutMiliseconds)
    {
      return _worker.Wait(timeoutMiliseconds);
    }

    public int executionThreadId { get { return _worker.executionThreadId; } }

    #region Properties from ICommandExecuterControl

    /// <summary>
    /// Defaults to true and is only stored here.
    /// </summary>
    private bool _canUpdateCommand = true;
    public string name { get { return _name; } set { _name = value; } }

    /// <summary>
    /// Starts as a private object; the setter lets a caller replace it with another lock object.
    /// </summary>
    public object cueLock { get { return _cueLock; } set { _cueLock = value; } }
    public bool canUpdateCommand { get { return _canUpdateCommand; } set { _canUpdateCommand = value; } }

    // These are used exclusivly by CCommandExecuterWorker!!!
    public CommandExecutionMode cmdExecMode { get { return _cmdExecMode; } set { _cmdExecMode = value; } }
    public CCommandInfo commandInfo { get { return _cmdInfo; } set { _cmdInfo = value; } }
    public ExecutionAsyncResult asyncResult { get { return _asyncResult; } set { _asyncResult = value; } }
    public AsyncCallback callback { get { return _callback; } set { _callback = value; } }
    public CommandProcessedCallback commandProcessed { get { return _commandProcessed; } set { _commandProcessed = value; } }
    public ContextUnlockCallback contextUnlock { get { return _contextUnlock; } set { _contextUnlock = value; } }

    /// <summary>
    /// A second set of slots with the same shape as the ones above; the worker reads and writes
    /// them too.
    /// </summary>
    public CCommandInfo commandInfoCue { get { return _cmdInfoCue; } set { _cmdInfoCue = value; } }
    public ExecutionAsyncResult asyncResultCue { get { return _asyncResultCue; } set { _asyncResultCue = value; } }
    public AsyncCallback callbackCue { get { return _callbackCue; } set { _callbackCue = value; } }
    public CommandProcessedCallback commandProcessedCue { get { return _commandProcessedCue; } set { _commandProcessedCue = value; } }
    public ContextUnlockCallback contextUnlockCue { get { return _contextUnlockCue; } set { _contextUnlockCue = value; } }

    /// <summary>
    /// These expose the public event fields below, so assigning through either name replaces the
    /// same field.
    /// </summary>
    public WeakEvent<CommandExecutingEventArgs> commandExecuting { get { return CommandExecuting; } set { CommandExecuting = value; } }
    public WeakEvent<CommandExecutionProgressedEventArgs> commandExecutionProgressed { get { return CommandExecutionProgressed; } set { CommandExecutionProgressed = value; } }
    public WeakEvent<CommandExecutedEventArgs> commandExecuted { get { return CommandExecuted; } set { CommandExecuted = value; } }

    #endregion Properties from ICommandExecuterControl

    #region Events

    public WeakEvent<CommandExecutingEventArgs> CommandExecuting;
    public WeakEvent<CommandExecutionProgressedEventArgs> CommandExecutionProgressed;
    public WeakEvent<CommandExecutedEventArgs> CommandExecuted;

    #endregion Events

    #region Private Data members

    private CommandExecutionMode _cmdExecMode;
    private CCommandInfo _cmdInfo;
    private ExecutionAsyncResult _asyncResult;
    private AsyncCallback _callback;
    private CommandProcessedCallback _commandProcessed;
    private ContextUnlockCallback _contextUnlock;
    private bool _simulationInProgress = false;
    /// <summary>
    /// Null means no CRC filtering. PreExecute sets it, and it is cleared whenever a simulation
    /// ends.
    /// </summary>
    private uint? _simulationCRC = null;
    /// <summary>
    /// Built when a simulation opens and kept after it closes; both cancel methods run its command.
    /// </summary>
    private CCommandInfo _cancelSimulationCommandInfo;
    private System.Type _simulationCommandType;

    private CCommandInfo _cmdInfoCue;
    private ExecutionAsyncResult _asyncResultCue;
    private AsyncCallback _callbackCue;
    private CommandProcessedCallback _commandProcessedCue;
    private ContextUnlockCallback _contextUnlockCue;

    private string _name;
    private object _cueLock = new object();
    /// <summary>
    /// Must be set through SetWorker before any call that reaches the worker, including Wait and
    /// executionThreadId.
    /// </summary>
    private CCommandExecuterWorker _worker;

    #endregion Private Data members
  }
}
