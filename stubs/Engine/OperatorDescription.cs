// Stand-in for the native media engine, which is outside this code: what the descriptions of its
// operators (the export formats and the smart generator's theme) share: the members of
// IOperatorTypeDescription and IOperatorEditorDescription that no code calls, which throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public abstract class OperatorDescription
    {
        public OperatorUsage Usage { get { throw new NotSupportedException(); } }
        public OperatorCategory Category { get { throw new NotSupportedException(); } }
        public string group { get { throw new NotSupportedException(); } }
        public int order { get { throw new NotSupportedException(); } }
        public string piconname { get { throw new NotSupportedException(); } }
        public int piconindex { get { throw new NotSupportedException(); } }
        public int piconwitdh { get { throw new NotSupportedException(); } }
        public MTime Start { get { throw new NotSupportedException(); } }
        public MTime End { get { throw new NotSupportedException(); } }
        public MTime ThumbnailPosition { get { throw new NotSupportedException(); } }
        public MTime ThumbnailInPosition { get { throw new NotSupportedException(); } }
        public MTime ThumbnailOutPosition { get { throw new NotSupportedException(); } }
        public IList<string> ExternalSourceFiles { get { throw new NotSupportedException(); } }
        public string Host { get { throw new NotSupportedException(); } }
        public DateTime TimeStamp { get { throw new NotSupportedException(); } }
        public string GetPresetPiconFilename(int PresetID) { throw new NotSupportedException(); }
        public string ExclusivePresenterName { get { throw new NotSupportedException(); } }
        public string XMLPath { get { throw new NotSupportedException(); } }
        public DateTime CreationTime { get { throw new NotSupportedException(); } }
        public string ExternalHelp { get { throw new NotSupportedException(); } }
        public IList<string> SystemTags { get { throw new NotSupportedException(); } }
        public string CustomModule { get { throw new NotSupportedException(); } }
        public string host { get { throw new NotSupportedException(); } }
    }
}
