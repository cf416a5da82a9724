using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Braveren.AppFramework
{
    public static partial class DebugUser
    {
        /// <summary>
        /// The framework's own debug output.
        /// </summary>
        public static partial class Af
        {
            public const uint User = 200;

            public static partial class Default
            {
                public static readonly DebugUserLevel Error = new DebugUserLevel(Af.User, DebugLevel.Levels.Critical);
            }
        }

        public static partial class Perf
        {
            public static partial class Misc
            {
                public static readonly DebugUserLevel WpfLayout = new DebugUserLevel(Perf.User, 2);
                public static readonly DebugUserLevel WpfLayoutVerbose = new DebugUserLevel(Perf.User, 3);
            }

            /// <summary>
            /// Switches that turn features off for measurements: a feature is off while its
            /// channel is active and the Ignore channel is not.
            /// </summary>
            public static partial class Disable
            {
                public const uint User = 101;

                public static readonly DebugUserLevel Waveform = new DebugUserLevel(Disable.User, 1);
                public static readonly DebugUserLevel Thumbnails = new DebugUserLevel(Disable.User, 2);
                public static readonly DebugUserLevel Ignore = new DebugUserLevel(Disable.User, 0);
            }
        }
    }

    /// <summary>
    /// Times a block: created with "using", it writes the block's text and its duration in
    /// milliseconds to the debug output when disposed.
    /// </summary>
    public sealed partial class GBMess : IDisposable
    {
        private readonly uint _user;
        private readonly uint _level;
        private readonly string _text;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public GBMess(uint user, uint level, string text)
        {
            _user = user;
            _level = level;
            _text = text;
        }

        public GBMess(DebugUserLevel userLevel, string text)
            : this(userLevel.user, userLevel.level, text)
        {
        }

        public void Dispose()
        {
            _watch.Stop();
            DebugLog.Traceln(_user, _level, "{0}: {1} ms", _text, _watch.ElapsedMilliseconds);
            if (_result != null)
            {
                _result(_watch.ElapsedMilliseconds, _text, _name);
            }
        }
    }

    /// <summary>
    /// Finds objects that outlive their use: ShouldCollect notes an object that is done with,
    /// and after Check (a full collection) GetCollectionCandidates lists the noted objects of a
    /// category that are still alive.
    /// </summary>
    public static class MemDebug
    {
        public class CollectionCandidate
        {
            internal CollectionCandidate(object instance, string category, string description)
            {
                Reference = new WeakReference(instance);
                Category = category;
                InstanceDescription = description;
            }

            internal WeakReference Reference { get; private set; }

            public string Category { get; private set; }

            public string InstanceDescription { get; private set; }
        }

        private static readonly List<CollectionCandidate> _candidates = new List<CollectionCandidate>();

        public static void ShouldCollect(object instance, string category, string kind)
        {
            if (instance == null)
            {
                return;
            }
            lock (_candidates)
            {
                _candidates.Add(new CollectionCandidate(instance, category, kind + " " + instance.GetType().FullName));
            }
        }

        /// <summary>
        /// Collects garbage and forgets the noted objects that are gone.
        /// </summary>
        public static void Check()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            lock (_candidates)
            {
                _candidates.RemoveAll(candidate => !candidate.Reference.IsAlive);
            }
        }

        /// <summary>
        /// The noted objects of the category (all with a null or empty category) still alive.
        /// </summary>
        public static IList<CollectionCandidate> GetCollectionCandidates(string category)
        {
            lock (_candidates)
            {
                return _candidates.FindAll(candidate => candidate.Reference.IsAlive &&
                    (string.IsNullOrEmpty(category) || candidate.Category == category));
            }
        }

        public static void Reset()
        {
            lock (_candidates)
            {
                _candidates.Clear();
            }
        }
    }
}
