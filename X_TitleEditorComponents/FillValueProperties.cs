using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The clip (picture or video) that fills a look detail: the clip of the title's input that the
    /// detail's image parameter refers to (SourceRefId), with the input's index and mark in.
    /// </summary>
    public class FillClip : INotifyPropertyChanged
    {
        private MTime _markIn;

        public event PropertyChangedEventHandler PropertyChanged;

        public IDocument Document { get; set; }

        public ID ClipId { get; set; }

        public uint InputId { get; set; }

        /// <summary>
        /// -1 while the detail refers to no input.
        /// </summary>
        public int SourceRefId { get; set; }

        public MTime MarkIn
        {
            get { return _markIn; }
            set
            {
                if (_markIn == value)
                    return;
                _markIn = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("MarkIn"));
            }
        }
    }

    /// <summary>
    /// The colour or the gradient that fills a look detail.
    /// </summary>
    public class FillColor
    {
        public ISolidColorBrushParameterValue Color { get; set; }

        public ILinearGradientBrushParameterValue Gradient { get; set; }

        public bool HasColor
        {
            get { return Color != null; }
        }

        public bool HasGradient
        {
            get { return Gradient != null; }
        }
    }

    /// <summary>
    /// A look detail's fill as an inspector property. A medium dropped on it is handed to the
    /// owner through the change event (DroppedObject), which then replaces the fill.
    /// </summary>
    public abstract class ValuePropertyFill<T> : ValueProperty<T>
    {
        private IDbObject _droppedObject;

        protected ValuePropertyFill(string id, string name, string hint, T value, bool visible, bool enabled, bool selected,
            bool enableMediaDrop, string customizedControlType, ChangeEventHandler change)
        {
            this.ID = id;
            EnableMediaDrop = enableMediaDrop;
            Init(name, hint, value, visible, enabled, selected, customizedControlType, change);
        }

        public bool EnableMediaDrop { get; private set; }

        public IDbObject DroppedObject
        {
            get { return _droppedObject; }
            set { SetField(ref _droppedObject, value, "DroppedObject"); }
        }
    }

    /// <summary>
    /// A look detail's colour fill as an inspector property.
    /// </summary>
    public class ValuePropertyFillColor : ValuePropertyFill<FillColor>
    {
        public ValuePropertyFillColor(string id, string name, string hint, FillColor value, bool visible, bool enabled, bool selected,
            bool enableMediaDrop, string customizedControlType, ChangeEventHandler change)
            : base(id, name, hint, value, visible, enabled, selected, enableMediaDrop, customizedControlType, change)
        {
        }
    }

    /// <summary>
    /// A look detail's clip fill as an inspector property: a medium dropped on it, a colour or
    /// gradient picked for it, or a new mark in of its clip is handed to the owner through the
    /// change event.
    /// </summary>
    public class ValuePropertyFillClip : ValuePropertyFill<FillClip>
    {
        private ISolidColorBrushParameterValue _newSolidColor;
        private ILinearGradientBrushParameterValue _newGradientColor;

        public ValuePropertyFillClip(string id, string name, string hint, FillClip value, bool visible, bool enabled, bool selected,
            bool enableMediaDrop, string customizedControlType, ChangeEventHandler change)
            : base(id, name, hint, value, visible, enabled, selected, enableMediaDrop, customizedControlType, change)
        {
        }

        public ISolidColorBrushParameterValue NewSolidColor
        {
            get { return _newSolidColor; }
            set { SetField(ref _newSolidColor, value, "NewSolidColor"); }
        }

        public ILinearGradientBrushParameterValue NewGradientColor
        {
            get { return _newGradientColor; }
            set { SetField(ref _newGradientColor, value, "NewGradientColor"); }
        }

        /// <summary>
        /// The mark in of the fill's clip.
        /// </summary>
        public MTime MarkIn
        {
            get { return Value == null ? MTime.Unassigned : Value.MarkIn; }
            set
            {
                if (Value == null || Value.MarkIn == value)
                    return;
                Value.MarkIn = value;
                OnChange("MarkIn");
            }
        }
    }
}
