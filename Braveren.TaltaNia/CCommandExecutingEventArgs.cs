/*
 * Event data for a command about to execute: it carries the command info and a dictionary of
 * attachments keyed by type, both supplied by whoever creates it.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
  public class CCommandExecutingEventArgs : CommandExecutingEventArgs
  {
   #region Construction

    public CCommandExecutingEventArgs(ICommandInfo info, Dictionary<Type, Object> properties)
    {
      _info = info;
      _properties = properties;
    }

   #endregion Construction

    #region Members from CommandExecutingEventArgs

    /// <summary>
    /// The lookup uses the exact typeof(T) key. A missing key, or a stored value that cannot be
    /// cast to T, yields default(T) instead of an exception.
    /// </summary>
    public override T GetAttachment<T>()
    {
      try
      {
        object attachment;
        if (_properties.TryGetValue(typeof(T), out attachment))
          return (T)attachment;
      }
      catch (InvalidCastException) { }

      return default(T);
    }

    #endregion Members from CommandExecutingEventArgs

    #region Properties override

    public override ICommandInfo CustomCommandInfo { get { return _info; } }

    #endregion Properties override

    #region Data members

    Dictionary<Type, Object> _properties;
    ICommandInfo _info;

    #endregion Data members
}
}
