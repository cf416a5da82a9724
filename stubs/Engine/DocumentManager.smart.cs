// Stand-in for the native media engine, which is outside this code: the documents its document
// manager holds in memory, by document id (the smart collection documents, and the documents the
// smart generator makes).
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public partial class DocumentManager
    {
        private static readonly Dictionary<uint, IDocument> Documents = new Dictionary<uint, IDocument>();
        private static uint _lastDocumentId;

        /// <summary>
        /// Keeps a new document under a new id; make gives it its id.
        /// </summary>
        internal static T Add<T>(System.Func<uint, T> make) where T : IDocument
        {
            lock (Documents)
            {
                T document = make(++_lastDocumentId);
                Documents.Add(document.DocumentId, document);
                return document;
            }
        }

        public uint NewSmartCollectionDocument(uint listCount, string tempName)
        {
            return Add(id => new SmartCollectionDocument(id, listCount, tempName)).DocumentId;
        }

        /// <summary>
        /// The open document of the id; null when there is none.
        /// </summary>
        public IDocument GetDocument(uint documentId)
        {
            lock (Documents)
            {
                IDocument document;
                return Documents.TryGetValue(documentId, out document) ? document : null;
            }
        }

        public bool CloseDocument(uint documentId)
        {
            lock (Documents)
            {
                return Documents.Remove(documentId);
            }
        }
    }
}
