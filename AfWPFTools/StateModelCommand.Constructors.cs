namespace Braveren.AppFramework.WPF
{
    public partial class StateModelCommand
    {
        /// <summary>
        /// Can execute whenever it has an Execute delegate; starts with State false.
        /// </summary>
        public StateModelCommand(ModelCommandExecute Execute)
            : this(Execute, null, false)
        {
        }

        /// <summary>
        /// Starts with State false.
        /// </summary>
        public StateModelCommand(ModelCommandExecute Execute, ModelCommandCanExecute CanExecute)
            : this(Execute, CanExecute, false)
        {
        }
    }
}
