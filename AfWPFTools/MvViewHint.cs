namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Tells the view factories which view is wanted: the user's expert level and a config, most
    /// often the name of the view part. default(MvViewHint) asks for any view.
    /// </summary>
    public struct MvViewHint
    {
        public MvExpertLevel level;
        public object config;

        /// <summary>
        /// Takes whichever view ranks best for the model.
        /// </summary>
        public static readonly MvViewHint FirstAvailable = new MvViewHint(MvExpertLevel.None, null);

        public MvViewHint(MvExpertLevel level)
            : this(level, null)
        {
        }

        public MvViewHint(MvExpertLevel level, object config)
        {
            this.level = level;
            this.config = config;
        }
    }
}
