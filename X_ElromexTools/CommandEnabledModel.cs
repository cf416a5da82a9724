using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.ElromexTools
{
	/// <summary>
	/// Enhances models with command sequences.
	/// </summary>
	public abstract class CommandEnabledModel:Model, ICommandEnabledModel
	{
		/// <summary>
		/// Command sequence events are wired and unwired in the setter, so changing the sequence
		/// never leaves handlers on the old one.
		/// </summary>
		private ICommandSequence _commandSequence;
		private ICommandRegistry _cmdReg;
		
		public virtual ICommandSequence CommandSequence
		{ 
			get
			{
				return _commandSequence;
			}
			set
			{
				// Unregister event if currently registered
				if (_commandSequence != null)
				{
					_commandSequence.CommandExecuting -= this.OnCommandExecuting;
					_commandSequence.CommandExecuted -= this.OnCommandExecuted;
					_commandSequence.CommandExecutionProgressed -= this.OnCommandProgress;
				}
				
				_commandSequence = value;
				
				if (_commandSequence != null)
				{
					_commandSequence.CommandExecuting += OnCommandExecuting;
					_commandSequence.CommandExecuted += this.OnCommandExecuted;
					_commandSequence.CommandExecutionProgressed += OnCommandProgress;
				}
				// Passes the new sequence, which may be null, down to nested non-editor models.
				UpdateNestedCommandSequences(this);
				OnPropertyChanged("CommandSequence");
			}
		}
	
		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Create the command by its type.
		/// </summary>
		/// <typeparam name="T"> The type of command to be created.</typeparam>
		/// <returns>The command.</returns>
		public T CreateCommand<T>()
			where T:class, ICommand
		{
			if (_cmdReg==null)
				_cmdReg=PublicInterface.Get<ICommandRegistry>();
			return _cmdReg.CreateCommand<T>();
		}

		///////////////////////////////////////////////////////////////////////
		
		/// <summary>
		/// The "is simulating" flag.
		/// </summary>
		protected bool IsSimulationMode
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Exceute the command.
		/// <param name="command">The command to execute.</param>
		/// <param name="simulate">True to simulate the execution.</param>
		/// <param name="testOnly">True to test the command only.</param>
		/// <returns> True if the command can be executed, false otherwise</returns>
		/// </summary>
		protected bool ExecuteCommand(ICommand command, bool simulate, bool testOnly)
		{
			// With no sequence attached, nothing is tested or run, and false is returned even when
			// testOnly is set.
			if (CommandSequence == null)
			{
				return false;
			}

			bool canDo = command.CanDo();

			if (testOnly==true)
			{
				// Not to execute. Just test the command
				return canDo;
			}
			if (!canDo)
			{
				// A failed simulated step ends any simulation already in progress.
				if (simulate && IsSimulationMode)
				{
					// Stop the simulation if it is running.
					CancelSimulation();
				}
				return false;
			}
			
			command.Simulate = simulate;
			// Set before running, so the mode reflects the latest call even if execution throws.
			IsSimulationMode = simulate;

			try
			{
				if (simulate)
				{
					// Simulated runs are asynchronous, so returning true only means the command
					// was started.
					CommandSequence.ExecuteAsync(command, null, null);
				}
				else
				{
					CommandSequence.Execute(command);
				}
			}
			catch (Exception e)
			{
				DebugLog.Trace(Braveren.AppFramework.DebugUser.Af.Default.Warning,
				               "Exception '{0}' while executing command: CommandName={1}",
				               e.Message, command.Name);
				// Exceptions are logged and reported as a false result instead of being rethrown.
				canDo = false;
			}
			return canDo;
		}
		
		
		/// <summary>
		/// Cancels the simulation and if not in simulation mode, 
		/// does nothing.
		/// </summary>
		protected void CancelSimulation()
		{
			if (IsSimulationMode)
			{
				IsSimulationMode = false;
				CommandSequence.CancelSimulation();
			}
		}

		protected virtual void UpdateNestedCommandSequences(IModel root)
		{
			foreach(IModel childModel in root.NestedModels)
			{
				// Nested editors keep their own sequences, so the walk stops there. It also stops
				// at children that already share this sequence, which prevents repeated walks.
				if (!(childModel is IEditorModel) &&
				    (childModel is ICommandSequenceHolder) && 
				    (childModel as ICommandSequenceHolder).CommandSequence != _commandSequence)
				{
					(childModel as ICommandSequenceHolder).CommandSequence = _commandSequence;
					
					UpdateNestedCommandSequences(childModel);
				}
			}
		}
		
		public override void NotifyNestedModelAdded(IModel model)
		{
			base.NotifyNestedModelAdded(model);
			
			// A child is only updated when this model is the nearest editor above it.
			if ((model is ICommandSequenceHolder) &&
			    (this == FindRootEditor(model)) &&
			    (model as ICommandSequenceHolder).CommandSequence != CommandSequence)
			{
				(model as ICommandSequenceHolder).CommandSequence = CommandSequence;
	
				UpdateNestedCommandSequences(model);
			}
		}
		
		/// <summary>
		/// Returns the model itself if it is an editor, otherwise the closest editor ancestor, or
		/// null if there is none.
		/// </summary>
		public static IEditorModel FindRootEditor(IModel model)
		{
			IModel cur = model;
			
			while (cur != null)
			{
				if (cur is IEditorModel)
				{
					return cur as IEditorModel;					
				}
				cur = cur.ParentModel;
			}
			
			return null;
		}
		
		public override bool Shutdown()
		{
			base.Shutdown();
			
			// Clearing the sequence unhooks the event handlers and clears nested holders.
			CommandSequence = null;
			
			return true;
		}
		
		/// <summary>
		/// When overriden allows the model to take 
		/// action when a command is executing.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event argument.</param>
		protected virtual void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
		{
			// Override if necessary.
		}
				
		/// <summary>
		/// When overriden allows the model to take action when the specified 
		/// command has finished executing.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event argument.</param>
		protected virtual void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			// Override if required.
		}
		
		
		/// <summary>
		/// When overriden allows the model to take action when the specified 
		/// command relates to the progress an executing command.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event argument.</param>
		protected virtual void OnCommandProgress(object sender, CommandExecutionProgressedEventArgs e)
		{
			// Override if required
		}
	}
}
