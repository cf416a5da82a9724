using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Documents
{
    /// <summary>
    /// This is the interface for a command to close a specified document.
    /// </summary>
    public interface ICloseDocumentCommand : ICommand
    {
        /// <summary>
        /// Document ID
        /// </summary>
        UInt32 DocumentId { set; }
    }// interface ICloseDocumentCommand

    /// <summary>
    /// This is the interface for a command to delete a specified document.
    /// </summary>
    public interface IDeleteDocumentCommand : ICommand
    {
        /// <summary>
        /// ID of the document to delete.
        /// </summary>
        UInt32 DocumentId { set; }
    }// interface IDeleteDocumentCommand

    /// <summary>
    /// The interface for the info object for a NewDocumentCommand.
    /// </summary>
    public interface INewDocumentCommandInfo : ICommandInfo
    {
        /// <summary>
        /// The document ID
        /// </summary> 
        UInt32 DocumentId { get; }
    }// interface INewDocumentCommandInfo

    /// <summary>
    /// This is the interface for a command to open a document from a file.
    /// </summary>
    public interface IOpenDocumentCommand : ICommand
    {
        /// <summary>
        /// Specifies the name and path of the file to open.
        ///</summary>
        string FilePath { set; }
    }// interface IOpenDocumentCommand

    /// <summary>
    /// This is the interface for the save document command.
    /// </summary>
    public interface ISaveDocumentCommand : ICommand
    {
        /// <summary>
        /// Returns the document ID that this command is attempting to save.
        /// </summary>
        UInt32 DocumentId { set; }
        /// <summary>
        /// Returns the input file path set by the caller.
        /// </summary>
        string FilePath { set; }
        /// <summary>
        /// Returns a bool flag specifying where overwrite should be performed without querying the caller.
        /// </summary>
        bool Overwrite { set; }
        /// <summary>
        /// Id of the newly added asset.
        /// </summary>
        UInt32 ProjectAssetTypeId { set; }
        ///<summary>
        /// Specifies whether the document file should be imported or not 
        /// and used as the parent if specified in SetParent()
        ///</summary>
        bool ImportDocumentFile { set; }

        /// <summary>
        /// Queries to see if the document was saved
        /// </summary>
        bool QuerySuccess();
    } // interface ISaveDocumentCommand
}// namespace Braveren.TaltaNia.Commands.Documents
