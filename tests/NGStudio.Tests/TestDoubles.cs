namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using Braveren.AppFramework;
    using Braveren.TaltaNia;

    /// <summary>
    /// What the tests' commands share (the engine implements and registers the command interfaces
    /// the code creates): a command is its own command info and runs once, as the sequence asks;
    /// Do, Undo and Redo set its outcome, and a failed command reports an error.
    /// </summary>
    [Serializable]
    public abstract class CommandDouble : ICommandControl, ICommandContextOperator, ICommandInfo
    {
        protected bool success;

        public abstract string Name { get; }
        public abstract Type CommandType { get; }
        public virtual bool IsWindable { get { return true; } }
        public string UniqueName { get { return Name; } }
        public string Description { get { return Name; } }
        public bool Simulate { get; set; }
        public double TriggerTime { get; set; }
        public ICommandInfo CustomCommandInfo { get { return this; } }
        public virtual ICommand CancelSimulationCommand { get { return null; } }
        public bool IsPurged { get { return false; } }
        public bool SubCommand { get { return false; } }
        public bool ProvidesProgress { get { return false; } }
        public CommandContext OperationContext { get { return CommandContext.Empty; } }
        public bool Success { get { return success; } }
        public CommandExecutionMode ExecutionMode { get { return CommandExecutionMode.Execute; } }

        [field: NonSerialized]
        public event EventHandler<CommandExecutionProgressedEventArgs> Progress;

        public bool CanDo() { return true; }
        public virtual bool CalculateCRC(out uint crc) { crc = 0; return false; }
        public bool QuerySuccess() { return success; }
        public ICommandError GetExecutionError() { return success ? null : new CommandDoubleError(); }
        public Dictionary<Type, object> GetAttachments() { return new Dictionary<Type, object>(); }
        public void Prologue() { }
        public void Epilogue() { }
        public abstract void Do();
        public abstract void Undo();
        public abstract void Redo();
    }

    [Serializable]
    public class CommandDoubleError : ICommandError
    {
    }

    /// <summary>
    /// The application's settings as the pages use them: values by section and key, in memory.
    /// The program's Settings reads and writes its file through WPF's XAML reader and writer,
    /// which do not load here (its constructor with a file throws); without a file it keeps
    /// nothing, but it refuses what it refuses in the program: each write goes through it first.
    /// </summary>
    internal class MemorySettings : RealProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly ISettings _program = new Braveren.AppFramework.WPF.Settings(null, null);

        private MemorySettings() : base(typeof(ISettings)) { }

        public static ISettings Create()
        {
            return (ISettings)new MemorySettings().GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            if (call.MethodName.StartsWith("Write"))
            {
                try
                {
                    call.MethodBase.Invoke(_program, call.Args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
            }
            string key = call.GetArg(0) + "." + call.GetArg(1);
            object result;
            switch (call.MethodName)
            {
                case "WriteSettingString":
                    _values[key] = call.GetArg(2);
                    result = true;
                    break;
                case "ReadSettingString":
                    result = _values.ContainsKey(key) ? _values[key] : call.GetArg(2);
                    break;
                default:
                    // The other kinds of values alike: written under their key, read back or the
                    // default.
                    if (call.MethodName.StartsWith("Write"))
                        _values[key] = call.GetArg(2);
                    else if (!call.MethodName.StartsWith("Read"))
                        throw new NotSupportedException(call.MethodName);
                    result = call.MethodName.StartsWith("Write") ? true : _values.ContainsKey(key) ? _values[key] : call.GetArg(2);
                    break;
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
