/*
 * Selection works per category: GetCategoryList lists the elements of a named category, and
 * GetCurrentSelection and SetCurrentSelection read and change the chosen element by name. Play and
 * Stop control the preview, and PreviewPlayState reports its state. StartRender takes a
 * destination file, CancelRender stops a render, and RenderState with RenderCompletionProgress
 * tracks it. HasExternalUi flags an external UI that ExtUiActivate and ExtUiDeactivate toggle and
 * that answers through the ExtUiSelectionComplete and ExtUiSaveRequest events.
 */
using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// A Soundstage content provider.
    /// </summary>
    public interface ISoundstageProvider
    {
        Guid ID { get; }
        SoundstageProviderState State { get; }
        string Name { get; }
        string Organization { get; set; }
        string ScratchDirectory { get; set; }
        string SelectionCookie { get; set; }
        string SelectionName { get; }
        MTime SelectionDuration { get; set; }
        SoundstagePlayState PreviewPlayState { get; }
        SoundstageRenderState RenderState { get; }
        float RenderCompletionProgress { get; }
        IList<ISoundstageElementDescription> OrganizationNames { get; }
        IList<ISoundstageElementDescription> CategoryNames { get; }
        bool HasExternalUi { get; }
        string ExtUiTargetId { get; set; }
        string ExtUiTargetDescription { get; set; }
        bool ExtUiRenderEnable { get; set; }

        IList<ISoundstageElementDescription> GetCategoryList(string category_name);
        string GetCurrentSelection(string category_name);
        bool SetCurrentSelection(string category_name, string element_name);
        bool Play();
        bool Stop();
        bool StartRender(string destination_file);
        bool CancelRender();
        /// <summary>
        /// Both CD notifications identify the drive by an integer index.
        /// </summary>
        bool NotifyCdInserted(int drive_index);
        bool NotifyCdRemoved(int drive_index);
        bool DisplayProviderAbout();
        bool GetMoreContent();
        bool ExtUiActivate(bool blocking_mode);
        bool ExtUiDeactivate();

        event EventHandler<SoundstageSelectionEventArgs> ExtUiSelectionComplete;
        event EventHandler<SoundstageSaveEventArgs> ExtUiSaveRequest;
    }
}
