// Stand-in for the native media engine, which is outside this code: its document manager. It
// reads only the project files it wrote itself (DocumentFiles.movieeditor.cs: the engine's document
// formats are not in this code); it holds the documents made in memory (DocumentManager.smart.cs),
// and what the code calls of it otherwise answers that no document is there.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public partial class DocumentManager : IDocumentManager
    {
        public string Description
        {
            get { return "DocumentManager"; }
        }

        public IDocument GetDocument(ID documentObjectID) { throw new NotSupportedException(); }

        public uint NewSequenceDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName) { throw new NotSupportedException(); }

        public uint NewDVDProjectDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName) { throw new NotSupportedException(); }

        public uint NewDVDProjectDocument( ID sequenceId, string tempName) { throw new NotSupportedException(); }

        public uint NewObjectIDDocument(ID objectID) { throw new NotSupportedException(); }

        public uint NewFXCollectionDocument(IList<IEffect> Effects) { throw new NotSupportedException(); }

        public uint NewPlayableFXDocument(Guid engineGuid, Guid effectGuid, Guid uiGuid, int PresetID) { throw new NotSupportedException(); }

        public uint NewPlayableFXCollectionDocument(Guid dbFXCollection) { throw new NotSupportedException(); }

        /// <summary>
        /// The stand-in reads no project files and keeps no documents: a record opens none.
        /// </summary>
        public IDocument OpenReadOnlyDocument(Guid dbRecord)
        {
            return null;
        }

        public IDocument OpenReadOnlyDocument(Guid superDbRecord, int[] subIdPath) { throw new NotSupportedException(); }

        public IDocument OpenReadOnlyDocument(string filePath) { throw new NotSupportedException(); }

        public uint OpenDocument(Guid superDbRecord, int[] subIdPath) { throw new NotSupportedException(); }

        public uint CopyDocument(uint documentId) { throw new NotSupportedException(); }

        public uint CopyAsSequenceDocument(uint documentId) { throw new NotSupportedException(); }

        public bool IsDocumentOpen(string file ) { throw new NotSupportedException(); }

        public bool IsDocumentEdited(string file) { throw new NotSupportedException(); }

        public bool SaveNewVariationOfEmbeddedObject(uint documentId, ID objectID, out Guid dbSubRecord) { throw new NotSupportedException(); }

        public bool HasReplacement(Guid dbRecord) { throw new NotSupportedException(); }

        public bool RemoveReplacement(Guid dbRecord) { throw new NotSupportedException(); }
    }
}
