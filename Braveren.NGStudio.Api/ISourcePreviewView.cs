using System;
using System.Windows;
using System.Windows.Input;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Preview of the source clip in an editor, from which the clip is inserted into the timeline.
    /// </summary>
    public interface ISourcePreviewView : IGenericPreviewView
    {
        ICommand InsertToTimelineCommand { set; }

        /// <summary>
        /// Fills a data object with the previewed source, e.g. when it is dragged.
        /// </summary>
        Action<IDataObject> GetSourcePreviewData { set; }
    }
}
