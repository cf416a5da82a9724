/*
 * Two contracts: a holder of a settable command sequence, and a model that extends it with a
 * generic factory for commands of a given class type.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    public interface ICommandSequenceHolder
    {
        Braveren.AppFramework.ICommandSequence CommandSequence { get; set; }
    }

    public interface ICommandEnabledModel : IModel, INotifyPropertyChanged, ICommandSequenceHolder
    {
        /// <summary>
        /// T must be a reference type implementing the framework's ICommand.
        /// </summary>
        T CreateCommand<T>() where T : class, Braveren.AppFramework.ICommand;
    }
}
