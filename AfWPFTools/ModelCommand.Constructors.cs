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
}
