using System;


namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    /// <summary>
    /// Apply Export preset event arguements
    /// </summary>
    public class ApplyPresetEventArgs : EventArgs
    {
        #region Private Members

        /// <summary>
        /// Set only by the constructor and never changed afterwards, so one args instance reports
        /// one fixed state.
        /// </summary>
        private bool _editable;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets if export preset is editable
        /// </summary>
        public bool Editable 
        {
            get { return _editable; }
        }

        #endregion


        #region ctor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editable">Editable state</param>
        public ApplyPresetEventArgs(bool editable)
        {
            _editable = editable;
        }
        #endregion
    }
}
