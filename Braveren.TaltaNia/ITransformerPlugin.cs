/*
 * Declares the contract a transformer plugin implements: SetDocument takes a document id, and Do
 * and SetDocument each return a Boolean. The plugin raises seven events to its subscribers:
 * requests for file names, folders, paths and previews, update and error reports, and XML
 * messages.
 */
using System;

namespace Braveren.TaltaNia
{
    [CSharpGenerator.ExportedInterface("{E2DB706D-B086-4509-8BBF-CC948BA77907}")]
    public interface ITransformerPlugin
    {
        Boolean Do();

        Boolean SetDocument(UInt32 documentId);

        String XMLCustomSet(string arguments);

        String AdjustParameters(string arguments);

        void SetOutputFileName(string outputFileName);

        event EventHandler<QueryFilenameEventArgs> QueryFilename;

        event EventHandler<QueryFolderEventArgs> QueryFolder;

        event EventHandler<QueryPathnameEventArgs> QueryPathname;

        event EventHandler<QueryPreviewEventArgs> QueryPreview;

        event EventHandler<UpdateEventArgs> Update;

        event EventHandler<DisplayErrorEventArgs> DisplayError;

        event EventHandler<XMLEventArgs> XMLCustomEvent;
    }
}
