/*
 * Holds the arguments for a color-picker command: the solid brush value to edit, a caption, a
 * refresh flag and callbacks for both color and gradient changes. It only stores these values and
 * runs no logic of its own.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    class ShowColorCommandParameter : IShowColorCommandParameter
    {
        public ISolidColorBrushParameterValue Color { get; set; }
        /// <summary>
        /// Starts true, so alpha is shown unless a caller turns it off.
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

        public string Caption { get; set; }

        public string Description { get { return "Show Color Command Parameter"; } }
    }
}
