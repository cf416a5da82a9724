using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Most methods work with numeric document IDs; resolve them with GetDocument.
    /// </summary>
    public interface IDocumentManager : IPublicInterface
    {
        /// <summary>
        /// Returns the document for this ID.
        /// </summary>
        IDocument GetDocument(uint documentId);
        IDocument GetDocument(ID documentObjectID);

        #region Document Construction / Destruction


        /// <summary>
        /// Returns the new document ID.
        /// </summary>
        uint NewSequenceDocument(uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat, string tempName);
        /// <summary>
        /// HD variants take no track count, unlike the standard overloads.
        /// </summary>
        uint NewSequenceDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName);

        /// <summary>
        /// Returns the new document ID.
        /// </summary>
        uint NewDVDProjectDocument(uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat, string tempName);
        /// <summary>
        /// HD variant without a track count.
        /// </summary>
        uint NewDVDProjectDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName);

        /// <summary>
        /// Creates a new dvd project document from the provided sequence.
        /// </summary>
        /// <param name="sequenceId">id of the sequence document to copy</param>
        /// <param name="tempName">Name for doucment</param>
        /// <returns></returns>
        uint NewDVDProjectDocument( ID sequenceId, string tempName);

        /// <summary>
        /// Returns the new document ID.
        /// </summary>
        uint NewSmartCollectionDocument(uint listCount, string tempName);

        /// <summary>
        /// Records sourceDocumentId, which IExportCollection reports as SourceDocumentId.
        /// </summary>
        uint NewExportCollectionDocument(uint sourceDocumentId, string tempName);

        /// <summary>
        /// Returns the new document ID.
        /// </summary>
        uint NewObjectIDDocument(ID objectID);

        /// <summary>
        /// Returns the new document ID.
        /// </summary>
        uint NewFXCollectionDocument(IList<IEffect> Effects);

        /// <summary>
        /// Returns the new document ID.
        /// </summary>
        uint NewPlayableFXDocument(Guid engineGuid, Guid effectGuid, Guid uiGuid, int PresetID);

        /// <summary>
        /// Returns the new document ID.
        /// </summary>
        uint NewPlayableFXCollectionDocument(Guid dbFXCollection);

        /// <summary>
        /// Read-only overloads return the document itself; OpenDocument returns an ID.
        /// </summary>
        IDocument OpenReadOnlyDocument(Guid dbRecord);
        /// <summary>
        /// subIdPath addresses a nested record inside superDbRecord.
        /// </summary>
        IDocument OpenReadOnlyDocument(Guid superDbRecord, int[] subIdPath);
        /// <summary>
        /// Returns the document itself, not an ID.
        /// </summary>
        IDocument OpenReadOnlyDocument(string filePath);

        /// <summary>
        /// bRecover requests recovery while opening.
        /// </summary>
        uint OpenDocument(Guid dbRecord, bool bRecover);
        /// <summary>
        /// subIdPath addresses a nested record, as in OpenReadOnlyDocument.
        /// </summary>
        uint OpenDocument(Guid superDbRecord, int[] subIdPath);
        /// <summary>
        /// bRecover requests recovery while opening.
        /// </summary>
        uint OpenDocument(string filePath, bool bRecover);


        /// <summary>
        /// Copy the document, which can reference larger media (e.g. 10 sec) in one of its clips.
        /// The copied document will only contain media exactly spanning the clips.
        /// Objects in the copies document will have different ids assigned.
        /// </summary>
        uint CopyDocument(uint documentId);

        /// <summary>
        /// This function makes a copy of the source document, suitable to be displayed in the EWP at the same
        /// time while the original is opened for editing eg. It is basically a CopyDocument,
        /// which in addition converts the IDVDProject objects into ISequences.
        /// This function can also be used to create a reduced sequence model from a (reduced) DVDProject model,
        /// with which the corresponding original great model can be created (via DVD Render).
        /// Objects contained in the copy will be given new ids.
        /// </summary>
        /// <param name="documentId">the document to copy as DVD Project document</param>
        /// <returns>the sequence copy document ID, or 0 if an error occurs</returns>
        uint CopyAsSequenceDocument(uint documentId);

        /// <summary>
        /// Closing invalidates the ID for GetDocument.
        /// </summary>
        bool CloseDocument(uint documentId);
        /// <summary>
        /// Move and overwrite control how an existing file is treated; isTemporary marks a
        /// temporary save.
        /// </summary>
        bool SaveDocument(uint documentId, string filePath, bool move, bool overwrite, bool isTemporary);
        /// <summary>
        /// Takes a file path, not a document ID.
        /// </summary>
        bool IsDocumentOpen(string file );
        /// <summary>
        /// Takes a file path, not a document ID.
        /// </summary>
        bool IsDocumentEdited(string file);

        /// <summary>
        /// Saves the passed document as a variation of the source and replaces the
        /// passed document with a read-only one. Objects inside the passed document get 
        /// new ids to avoid clashes with other documents.
        /// </summary>
        bool SaveVariation(uint documentId, Guid dbRecord, out Guid dbSubRecord);
        /// <summary>
        /// Returns the new sub record through dbSubRecord.
        /// </summary>
        bool SaveNewVariation(uint documentId, Guid dbRecord, out Guid dbSubRecord);
        /// <summary>
        /// Returns the new sub record through dbSubRecord.
        /// </summary>
        bool SaveNewVariationOfEmbeddedObject(uint documentId, ID objectID, out Guid dbSubRecord);

        /// <summary>
        /// Reports whether a replacement exists for this record.
        /// </summary>
        bool HasReplacement(Guid dbRecord);
        /// <summary>
        /// Removes the replacement for this record.
        /// </summary>
        bool RemoveReplacement(Guid dbRecord);

        /// Queries information about a document (e.g. a .pds )
        bool QueryDocumentClass(string filePath, out string type);


        #endregion

    }
}
