/*
 * Declares the service that holds a transformer setup. Its state is a document id set through
 * SetDocument, target engine and type GUIDs, the current transformer with its descriptions,
 * parameter set and presets, and the export and transformation modes. CanDo and Do take no
 * transformer arguments, so they act on that state. It declares all seven events of
 * ITransformerPlugin and its XMLCustomSet and AdjustParameters. It adds Notification, QueryLogin,
 * QuerySettings, QueryBitmapBuffer, TransformationStarted and TransformationFinished, and
 * PropertyChanged comes through INotifyPropertyChanged.
 */
using Braveren.AppFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Braveren.TaltaNia
{
    [CSharpGenerator.TransactableInterface("AB10EE4A-2716-40f9-8E29-3470544FFFE0")]
    public interface ITransformerService : INotifyPropertyChanged, IPublicInterface
    {
        Guid TargetEngine { get; set; }

        Guid TargetType { get; set; }

        /// <summary>
        /// DocumentId has no setter, so SetDocument is the way this interface offers to change it.
        /// </summary>
        UInt32 DocumentId { get; }

        IList<IOperatorEditorDescription> EditorDescriptions { get; }

        IList<IOperatorTypeDescription> Transformers { get; }

        OperatorId CurrentTransformer { get; set; }

        IOperatorTypeDescription CurrentTransformerTypeDescription { get; }

        IOperatorEditorDescription CurrentTransformerEditorDescription { get; }

        IOperatorProperty CurrentTransformerParameterSet { get; set; }

        IList<IOperatorPreset> CurrentTransformerPresets { get; }

        PreProcessingType CurrentExportMode { get; set; }

        SmartTransformationType TransformationType { get; set; }

        object Get(Type type);

        Boolean SetDocument(UInt32 documentId);

        event EventHandler<NotificationEventArgs> Notification;

        event EventHandler<QueryFilenameEventArgs> QueryFilename;

        event EventHandler<QueryFolderEventArgs> QueryFolder;

        event EventHandler<QueryPathnameEventArgs> QueryPathname;

        event EventHandler<QueryPreviewEventArgs> QueryPreview;

        event EventHandler<UpdateEventArgs> Update;

        event EventHandler<DisplayErrorEventArgs> DisplayError;

        event EventHandler<QueryLoginEventArgs> QueryLogin;

        event EventHandler<QuerySettingsEventArgs> QuerySettings;

        event EventHandler<QueryBitmapBufferEventArgs> QueryBitmapBuffer;

        event EventHandler<EventArgs> TransformationStarted;

        event EventHandler<TransformationFinishedEventArgs> TransformationFinished;

        event EventHandler<XMLEventArgs> XMLCustomEvent;

        String XMLCustomSet(string arguments);

        String AdjustParameters(string arguments);

        IDiskSpaceEstimation EstimateDiskSpace(DiscSpaceEstimationType estimationType);

        IOperatorPropertyDescription GetCurrentTransformerParameterSetDescription();

        /// <summary>
        /// Returns a Boolean and fills PluginMediaInfo. Its attributes mark it as a transaction
        /// method and the out value as transverse input.
        /// </summary>
        [TransactionMethod]
        Boolean CanDo([TransverseInputParameter] out PluginMediaInfo pluginInfo);

        /// <summary>
        /// isSourcesChanged is flagged NonTransform, and ReportChangesOnSuccess is false on this
        /// method.
        /// </summary>
        [TransverseInputOutputMethod(ReportChangesOnSuccess=false)]
        Boolean Do(
            [TransverseInputParameter(NonTransform=true)] Boolean isSourcesChanged);
    }
}
