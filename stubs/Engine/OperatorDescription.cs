// Stand-in for the native media engine, which is outside this code: what the descriptions of its
// operators (the effects, montages and music of Operators.cs, the export formats and the smart
// generator's theme) share: where an operator belongs in the library (category, use, group, host,
// tags, time stamps) and its runtime range. Members of IOperatorTypeDescription and
// IOperatorEditorDescription that no code calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public abstract class OperatorDescription
    {
        /// <summary>
        /// When the stand-in's operators were made: the library keeps a record until a newer one
        /// comes.
        /// </summary>
        private static readonly DateTime Made = new DateTime(2011, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        protected OperatorDescription()
        {
            Host = "Studio";
            TimeStamp = Made;
            CreationTime = Made;
            ExclusivePresenterName = string.Empty;
            SystemTags = new List<string>();
        }

        public OperatorUsage Usage { get; protected set; }
        public OperatorCategory Category { get; protected set; }
        public string group { get; protected set; }
        public int order { get; protected set; }

        /// <summary>
        /// The runtime range: from the start for the operator's default length, in seconds.
        /// </summary>
        protected double Seconds { get; set; }
        public MTime Start { get { return MTime.Zero; } }
        public MTime End { get { return new MTime(Seconds); } }

        public string Host { get; private set; }
        public string host { get { return Host; } }
        public DateTime TimeStamp { get; private set; }
        public DateTime CreationTime { get; private set; }
        public string ExclusivePresenterName { get; private set; }
        public IList<string> SystemTags { get; private set; }

        /// <summary>
        /// The stand-in's operators bring no help page and no module of their own.
        /// </summary>
        public string ExternalHelp { get { return null; } }
        public string CustomModule { get { return null; } }

        public string piconname { get { throw new NotSupportedException(); } }
        public int piconindex { get { throw new NotSupportedException(); } }
        public int piconwitdh { get { throw new NotSupportedException(); } }
        public MTime ThumbnailPosition { get { throw new NotSupportedException(); } }
        public MTime ThumbnailInPosition { get { throw new NotSupportedException(); } }
        public MTime ThumbnailOutPosition { get { throw new NotSupportedException(); } }
        public IList<string> ExternalSourceFiles { get { throw new NotSupportedException(); } }
        public string GetPresetPiconFilename(int PresetID) { throw new NotSupportedException(); }
        public string XMLPath { get { throw new NotSupportedException(); } }
    }
}
