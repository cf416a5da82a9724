/*
 * A serializable list of ViewCommands with lookup by Name. It also carries a separate,
 * unserialized collection of ViewCommandTemplates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	using ICommand = System.Windows.Input.ICommand;
	[Serializable]
	public class ViewCommandList : SerializableObservableCollection<ViewCommand>
	{
		/// <summary>
		/// Marked NonSerialized, and the deserialization constructor does not create it, so it is
		/// null after deserialization until it is assigned.
		/// </summary>
		[NonSerialized]
		ObservableCollection<ViewCommandTemplate> _ViewCommandTemplates;

		protected ViewCommandList(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ViewCommandList()
		{
			_ViewCommandTemplates = new ObservableCollection<ViewCommandTemplate>();
		}

		public ObservableCollection<ViewCommandTemplate> ViewCommandTemplates
		{
			get
			{
				return _ViewCommandTemplates;
			}
			set
			{
				_ViewCommandTemplates = value;
			}
		}

		/// <summary>
		/// Linear scan that skips null entries and compares names by string equality. With
		/// duplicate names, the earliest entry wins. A null name or an empty list returns null.
		/// </summary>
		public ViewCommand GetViewCommandByName(string CommandName)
		{
			if (CommandName == null || this.Count == 0)
				return null;

			IList<ViewCommand> vCmds = this.Items;
			for (int i = 0; i < this.Count; i++)
			{
				if (vCmds[i] != null && vCmds[i].Name == CommandName)
					return vCmds[i];
			}
			return null;
		}

		/// <summary>
		/// Returns false when no command has that name. Otherwise the assignment runs
		/// OnCommandChanged, which updates the command's gestures.
		/// </summary>
		public bool SetModelCommand(string CommandName, ICommand command)
		{
			ViewCommand vCmd = GetViewCommandByName(CommandName);
			if (vCmd == null)
				return false;
			vCmd.Command = command;
			return true;
		}
	}
}
