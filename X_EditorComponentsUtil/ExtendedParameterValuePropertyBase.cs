using System;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// A bag around one parameter's value property with its toggles: the value property at
    /// iValuePropertyIdx, the keyframe toggle at iKeyframePropIdx and the activate toggle at
    /// iActivatePropIdx (an index of -1: not there). Value is the bag itself.
    /// </summary>
    [Serializable]
    public abstract class ExtendedParameterValuePropertyBase : ValuePropertyBag
    {
        protected int iValuePropertyIdx = -1;
        protected int iKeyframePropIdx = -1;
        protected int iActivatePropIdx = -1;

        public ValuePropertyBag Value
        {
            get { return this; }
        }

        public ValuePropertyBase ValueProperty
        {
            get { return Child(iValuePropertyIdx); }
        }

        public EnableKeyframesProperty EnableKeyframesProperty
        {
            get { return Child(iKeyframePropIdx) as EnableKeyframesProperty; }
        }

        public ActivateParameterProperty ActivateParameterProperty
        {
            get { return Child(iActivatePropIdx) as ActivateParameterProperty; }
        }

        /// <summary>
        /// The extended property that is the given property or holds it (as its value or a toggle),
        /// else null.
        /// </summary>
        public static ExtendedParameterValuePropertyBase FromSubProperty(ValuePropertyBase property)
        {
            if (property == null)
                return null;
            return property as ExtendedParameterValuePropertyBase ?? property.Parent as ExtendedParameterValuePropertyBase;
        }

        private ValuePropertyBase Child(int index)
        {
            return index >= 0 && index < Count ? ValuePropertyList[index] : null;
        }
    }

    /// <summary>
    /// Whether a parameter is keyframed; ParamColor is the colour its keyframes are drawn in.
    /// </summary>
    [Serializable]
    public class EnableKeyframesProperty : ValuePropertyBool
    {
        public EnableKeyframesProperty(string name, string hint, bool keyframesEnabled, bool visible, bool enabled, bool selected)
            : base(null, name, hint, keyframesEnabled, visible, enabled, selected)
        {
        }

        public System.Windows.Media.Color ParamColor { get; set; }
    }

    /// <summary>
    /// Whether a parameter is active. EnableReset tells whether its value can be reset (it is not
    /// at its default); the toggle is enabled when the parameter can be switched.
    /// </summary>
    [Serializable]
    public class ActivateParameterProperty : ValuePropertyBool
    {
        public ActivateParameterProperty(string name, string hint, bool enableReset, bool enableActivation, bool visible, bool selected)
            : base(null, name, hint, true, visible, enableActivation, selected)
        {
            EnableReset = enableReset;
        }

        public bool EnableReset { get; set; }
    }
}
