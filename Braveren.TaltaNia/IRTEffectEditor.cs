using System;
using System.Windows;

namespace Braveren.TaltaNia
{
    #region Effect Editor IRTInterface

    /// <summary>
    /// Real-time interface for an effect editor hosted inside a parent window.
    /// </summary>
    public interface IRTEffectEditor : IRTInterface
    {
        /// <summary>
        /// Returns a width/height based rectangle of the effect.
        /// </summary>
        Rect GetRect();

        /// <summary>
        /// Opens the effect editor GUI within the specified parent window.
        /// </summary>
        bool Open(IntPtr hwndParent);

        /// <summary>
        /// Closes the currently open effect editor GUI. This should be called if another
        /// method call (e.g. CloseRTGuiInterface on the player) hs triggered that the teh
        /// GUI should close. For example DeleteEffect or QuitPlayerSession.
        /// </summary>
        bool Close();

        /// <summary>
        /// Raised when the editor's state changes, so the host can resynchronise.
        /// </summary>
        event EffectEditorChangedHandler EffectEditorChanged;

        // methods called by the edit host (designer) application
        bool EditHost_UpdateBegin(EffectEditorUpdateReason eReason);
        /// <summary>
        /// Must be called between EditHost_UpdateBegin and EditHost_UpdateEnd, which bracket one
        /// batch of value changes.
        /// </summary>
        bool EditHost_SetValue(int lParamId, double dfValue);
        bool EditHost_UpdateEnd();
    }
    #endregion
}
