/*
 * Reports the outcome of an executed command to its handlers: a success flag, the command info,
 * and a map of attachments keyed by type that GetAttachment looks up.
 */
using System;
using System.Collections.Generic;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	public class CCommandExecutedEventArgs : CommandExecutedEventArgs
	{
		private Dictionary<Type, object>	_properties;
		private ICommandInfo	_info;
		private bool				_success;
		
		public CCommandExecutedEventArgs(bool executionSuccess, ICommandInfo info, Dictionary<Type, object> properties)
		{
			_info = info;
			_success = executionSuccess;
			_properties = properties;
		}
		
		public override uint Version
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public override bool ExecutionSuccess
		{
			get { return _success; }
		}
		
		/// <summary>
		/// Looks up the entry stored under typeof(T) and returns default(T) both when no entry
		/// exists and when the stored object cannot be cast to T.
		/// </summary>
		public override T GetAttachment<T>()
		{
			try
			{
				object retVal;
				if(_properties.TryGetValue(typeof(T), out retVal))
				{
					return (T) retVal;
				}
			}
			catch (InvalidCastException)
			{
				;
			}
			return default(T);
		}
		
		public override ICommandInfo CustomCommandInfo
		{
			get { return _info; }
		}
	}
}
