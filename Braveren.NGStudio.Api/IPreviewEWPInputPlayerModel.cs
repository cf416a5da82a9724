using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// A preview that can also play an input of an effect (its snapshot with the clip it takes),
    /// optionally from a position; null inputs detach it again.
    /// </summary>
    public interface IPreviewEWPInputPlayerModel : IPreviewMediaPlayerModel
    {
        void SetEWPInput(IObjectSnapshot input, IBaseClip clip);
        void SetEWPInput(IObjectSnapshot input, IBaseClip clip, MTime position);
    }
}
