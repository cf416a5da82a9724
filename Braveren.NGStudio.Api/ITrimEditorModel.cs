/*
 * Trim editor preview model: activated with a sequence and a document version, it reports trim
 * points and trim actions through handlers the host assigns.
 */
using System;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    public interface ITrimEditorModel : IGenericPreviewModel, IPreviewMediaPlayerModel
    {
        void Activate(ISequence sequence, uint referenceDocVersion);

        bool IsTimelinePreviewMode { get; set; }
        bool IsSoloMode { get; set; }
        EventHandler<SetTrimPointEventArgs> OnSetTrimPoint { set; }
        EventHandler<DoTrimEventArgs> OnDoTrim { set; }
    }
}
