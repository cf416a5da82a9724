/*
 * Holds the arguments for a gradient-picker command: the linear gradient brush value to edit, a
 * caption, a refresh flag and callbacks for color and gradient changes. It only stores these
 * values; whoever receives it reads them and invokes the callbacks.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    class ShowGradientCommandParameter : IShowGradientCommandParameter
    {
        public ILinearGradientBrushParameterValue Gradient { get; set; }
        /// <summary>
        /// Defaults to true, so alpha editing stays on unless a caller sets ShowAlpha false.
        /// </summary>
        private bool _showAlpha = true;
        public bool ShowAlpha
        {
            get
            {
                return _showAlpha;
            }
            set
            {
                _showAlpha = value;
            }
        }

        public bool IsNeedRefresh { get; set; }

        public ColorChangedHandler ColorChangedCallBack { get; set; }

        public GradientChangeHandler GradientChangedCallBack { get; set; }

        #region IColorPickerCallBacks Members


        public string Caption { get; set; }

        #endregion

        public string Description { get { return "Show Gradient Command Parameter"; } }
    }
}
