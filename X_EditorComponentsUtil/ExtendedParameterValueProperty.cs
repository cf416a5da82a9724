/*
 * Wraps a value property together with controls for keyframing and activation into one group shown
 * as a keyframed property. The constructor copies the wrapped property's display state, adds the
 * children in a fixed order and records each child's index. After that, the change handler keeps
 * the name, visibility, changing, enabled and selection state mirrored from the wrapped property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// This Value represents a ValueProperty with additional properties for Keyframing and Activation
    /// </summary>
    [Serializable]
    public class ExtendedParameterValueProperty : ExtendedParameterValuePropertyBase
    {
        IList<Keyframe> _Keyframes;

        public ExtendedParameterValueProperty(ValuePropertyBase _ValueProperty, IParameter _Parameter, bool _EnableKeyframing)
        {
            Name = _ValueProperty.Name;
            Visible = _ValueProperty.Visible;
            Changing = _ValueProperty.Changing;
            Enabled = _ValueProperty.Enabled;
            Selected = _ValueProperty.Selected;
            Hint = _ValueProperty.Hint;
            LockID = _ValueProperty.LockID;

            // Keeps this wrapper in step with later changes to the wrapped property.
            _ValueProperty.PropertyChanged += new PropertyChangedEventHandler(_ValueProperty_PropertyChanged);

            CustomizedControlType = "KeyframedProperty";

            // Holds the parameter's list reference, so changes made through either one are seen by
            // both.
            _Keyframes = _Parameter.Keyframes;

            Add(_ValueProperty);
            // The value property is added before the other children, and its index is recorded for
            // later lookup.
            iValuePropertyIdx = Count - 1;

            // The keyframe toggle is added only when it is asked for and the parameter supports
            // some interpolation; otherwise iKeyframePropIdx is not set here.
            if (_EnableKeyframing && _Parameter.SupportedInterpolationTypes != InterpolationTypes.none)
            {
                Add(new EnableKeyframesProperty(@"Enable Keyframes", Hint, _Parameter.KeyframesEnabled, true, true, false));
                iKeyframePropIdx = Count - 1;
            }

            bool  bEnableReset = !_ValueProperty.IsDefault;
            // Activation can be toggled for parameters that can be deactivated and are either
            // inactive or still at their default value.
            bool  bEnableActivation = _Parameter.CanDeactivate && (!_Parameter.IsActivated || _ValueProperty.IsDefault);
            Add(new ActivateParameterProperty(@"Activate", Hint, bEnableReset, bEnableActivation, true, false));
            iActivatePropIdx = Count - 1;
        }

        void _ValueProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visible")
            {
                Visible = (sender as ValuePropertyBase).Visible;
                return;
            }
            else if (e.PropertyName == "Changing")
            {
                Changing = (sender as ValuePropertyBase).Changing;
                return;
            }
            else if (e.PropertyName == "Name")
            {
                Name = (sender as ValuePropertyBase).Name;
                return;
            }
            else if (e.PropertyName == "Enabled")
            {
                Enabled = (sender as ValuePropertyBase).Enabled;
                // Enabled is also passed on to the keyframe and activate children when they exist.
                if (EnableKeyframesProperty != null)
                    EnableKeyframesProperty.Enabled = Enabled;
                if (ActivateParameterProperty!= null)
                    ActivateParameterProperty.Enabled = Enabled;
                return;
            }
            else if (e.PropertyName == "Selected")
            {
                Selected = (sender as ValuePropertyBase).Selected;
            }
        }

        public IList<Keyframe> Keyframes
        {
            get
            {
                return _Keyframes;
            }
            set
            {
                if (_Keyframes != value)
                {
                    _Keyframes = value;
                    OnPropertyChanged("Keyframes");
                }
            }
        }

        public override string ValueToText()
        {
            // Joins the child values with semicolons, for example children giving "1" and "0.5"
            // produce "1;0.5"; a missing value or list gives "null".
            if (Value == null || Value.ValuePropertyList == null) return "null";
            string txt = "";
            foreach (ValuePropertyBase pb in Value.ValuePropertyList)
            {
                if (txt != "") txt += ";";
                txt += pb.ValueToText();
            }
            return txt;
        }
    }
}
