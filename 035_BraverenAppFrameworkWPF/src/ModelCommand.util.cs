namespace Braveren.AppFramework.WPF
{
    public partial class ModelCommand
    {
        /// <summary>
        /// A command that can execute whenever it has an Execute delegate.
        /// </summary>
        public ModelCommand(ModelCommandExecute Execute)
            : this(Execute, null)
        {
        }
    }

    public partial class StateModelCommand
    {
        /// <summary>
        /// Starts with State false.
        /// </summary>
        public StateModelCommand(ModelCommandExecute Execute, ModelCommandCanExecute CanExecute)
            : this(Execute, CanExecute, false)
        {
        }
    }
}
