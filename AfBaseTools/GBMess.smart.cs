namespace Braveren.AppFramework
{
    /// <summary>
    /// Receives a timing when the GBMess that was given it ends: the milliseconds, the text and the
    /// measurement's name.
    /// </summary>
    public delegate void GBMessResult(double time, string details, object name);

    public static partial class DebugUser
    {
        public static partial class Perf
        {
            public static partial class Misc
            {
                /// <summary>
                /// Timings of the smart generator's runs.
                /// </summary>
                public static readonly DebugUserLevel SmartTransformation = new DebugUserLevel(Perf.User, 6);
            }
        }
    }

    public sealed partial class GBMess
    {
        private readonly GBMessResult _result;
        private readonly object _name;

        /// <summary>
        /// Also hands the timing to result, under name, when disposed.
        /// </summary>
        public GBMess(DebugUserLevel userLevel, string text, GBMessResult result, object name)
            : this(userLevel, text)
        {
            _result = result;
            _name = name;
        }
    }
}
