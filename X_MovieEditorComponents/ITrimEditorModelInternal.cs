/*
 * Adds a preview model for each trim side, a settable UI dispatcher, and calls to enter a trim and
 * trim by a frame count.
 */
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface ITrimEditorModelInternal : ITrimEditorModel
    {
        ITrimPreviewModel LeftPreviewModel { get; }
        ITrimPreviewModel RightPreviewModel { get; }

        System.Windows.Threading.Dispatcher UIDispatcher { set; }
        bool EnterTrim(bool isLeftTrim);
        void DoTrim(int framesCount, bool isLeftTrim, Api.EditActionType actionType);
    }
}
