using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The execution error of a command that was to change a document that is read-only.
    /// </summary>
    public class DocumentReadOnlyError : ICommandError
    {
    }
}
