using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// An object (such as a document) whose commands share one CommandContext.
    /// </summary>
    public interface ICommandContextObject
    {
        CommandContext Context { get; }
    }

    /// <summary>
    /// A command that names the context it operates on.
    /// </summary>
    public interface ICommandContextOperator
    {
        CommandContext OperationContext { get; }
    }
}
