/*
 * Carries one effect-editor change to handlers: its kind, the parameter ID and a numeric value,
 * all fixed at construction.
 */
namespace Braveren.TaltaNia
{
    using System;

    public class EffectEditorChangedEventArgs : EventArgs
    {
        private eEffectEditorChangedType _Type;
        private double _Value;
        private int _ParamID;

        /// <summary>
        /// Arguments run type, parameter ID, value, unlike the field order, so positional callers
        /// must follow this signature.
        /// </summary>
        public EffectEditorChangedEventArgs(eEffectEditorChangedType type, int paramID, double value)
        {
            this._Type = type;
            this._ParamID = paramID;
            this._Value = value;
        }

        public int ParamID
        {
            get
            {
                return this._ParamID;
            }
        }

        public eEffectEditorChangedType Type
        {
            get
            {
                return this._Type;
            }
        }

        public double Value
        {
            get
            {
                return this._Value;
            }
        }
    }
}
