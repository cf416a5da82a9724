using System;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// A preview: a media player with its transport, showing a library item, a clip or a
    /// document between StartPos and EndPos.
    /// </summary>
    public interface IPreviewMediaPlayerModel : IModel
    {
        IBasePlayerModel M_Player { get; }
        ITransportModel M_Transport { get; }

        string Name { get; set; }
        string SettingsSection { set; }
        Guid ClipGuid { get; }
        SourceCategories SourceCategoryMode { get; }
        Size OriginalSize { get; }

        bool IsAssetLoaded { get; }
        bool IsPlaying { get; }
        bool IsScrubbing { get; set; }
        bool IsAudioScrubbing { get; set; }
        bool IsFullScreen { get; set; }
        bool IsPlayerAtStartPos { get; }
        bool IsPlayerAtEndPos { get; }
        bool IsJumpToStartAllowed { set; }
        bool EnableMarkInOut { set; }
        bool EnableWavePreviewScrubZoom { set; }

        MTime Position { get; set; }
        MTime StartPos { get; set; }
        MTime EndPos { get; set; }
        MTime MarkIn { get; }
        MTime MarkOut { get; }

        void SetFile(string filename);
        void SetClip(IDbObject dbObject);
        void SetClip(IBaseClip clip);
        void SetClip(IBaseClip clip, MTime firstSeekPos);
        void SetDocument(IDocument document);
        void SetDocument(IDocument document, object customPlayerInfo);
        void SetPlayerStart(MTime start);
        void SetPlayerEnd(MTime end);

        void Play();
        void Stop();
        void Seek(MTime position);
    }
}
