using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
  /// <summary>
  /// Carries the progress of a running command with the command's info and attachments.
  /// </summary>
  public class CCommandExecutionProgressedEventArgs : CommandExecutionProgressedEventArgs
  {
    public CCommandExecutionProgressedEventArgs(double progress, ICommandInfo info, Dictionary<Type, object> properties)
    {
      _progress = progress;
      _info = info;
      _properties = properties;
    }

    public override double Progress { get { return _progress; } }

    public override ICommandInfo CustomCommandInfo { get { return _info; } }

    /// <summary>
    /// Returns the default of T when no entry is stored under typeof(T).
    /// </summary>
    public override T GetAttachment<T>()
    {
      object attachment;
      if (_properties != null && _properties.TryGetValue(typeof(T), out attachment) && attachment is T)
        return (T)attachment;
      return default(T);
    }

    private double _progress;
    private ICommandInfo _info;
    private Dictionary<Type, object> _properties;
  }
}
