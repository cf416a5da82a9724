using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// This contains a selection wrapping API for the editor framework.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// A convenient access to the editing document for the current context to work with.
        /// </summary>
        IDocument Document { get; }

        /// <summary>
        /// A convenient access to the command sequence bound to the underline document.
        /// </summary>
        ICommandSequence CommandSequence { get; }

        /// <summary>
        /// A convenient short cut to the ISequence interface of its underline document.
        /// </summary>
        ISequence AsSequence { get; }

        /// <summary>
        /// Posts a command to the global event queue
        /// </summary>
        /// <param name="command">command to post</param>
        void PostCommand(ICommandControl command);
    };
}
