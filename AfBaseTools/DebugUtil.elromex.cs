namespace Braveren.AppFramework
{
    public static partial class DebugUser
    {
        public static partial class Af
        {
            public static partial class Default
            {
                public static readonly DebugUserLevel Warning = new DebugUserLevel(Af.User, DebugLevel.Levels.Warning);
            }
        }

        public static partial class Perf
        {
            public static partial class Misc
            {
                /// <summary>
                /// Timings of the program's start and of opening editors.
                /// </summary>
                public static readonly DebugUserLevel AppStart = new DebugUserLevel(Perf.User, 4);
                public static readonly DebugUserLevel OpenEditor = new DebugUserLevel(Perf.User, 5);
            }
        }
    }
}
