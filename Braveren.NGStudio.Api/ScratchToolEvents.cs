/*
 * Defines event-argument classes that carry operator effect parameter changes and property create,
 * query and set notifications to event handlers. Each class only holds data: its constructor
 * copies the arguments into settable properties with no checks, so null arrays, lists or
 * descriptions pass through unchanged. The three property classes share a Handled flag that every
 * constructor sets to false, so a handler can mark the event as dealt with.
 */
using System;
using AF = Braveren.AppFramework;
using AM = Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// The actions array is held by reference.
    /// </summary>
    public class EffectParametersChangedEventArgs : System.EventArgs
    {
        public EffectParametersChangedEventArgs(AM.OperatorInterpolationAction[] _actions, bool _commit) 
        {
            actions = _actions;
            commit = _commit; 
        }

        /// <summary>
        /// The setter is public, so a handler can replace the array that later handlers in the same
        /// invocation list will see.
        /// </summary>
        public AM.OperatorInterpolationAction[] actions { get; set; }
        public bool commit { get; set; }
    }

    public class EffectParametersChanged2EventArgs : System.EventArgs
    {
        public EffectParametersChanged2EventArgs(AM.OperatorParameterAction _action, AM.MTime _cur_pos, int[] _parameter_ids) 
        {
            action = _action;
            // The ids array is stored as given, not copied, just like the actions array above.
            parameter_ids = _parameter_ids;
            cur_pos = _cur_pos;
        }

        public AM.OperatorParameterAction action { get; set; }
        /// <summary>
        /// A null or empty array is kept as passed.
        /// </summary>
        public int[] parameter_ids { get; set; }
        public AM.MTime cur_pos { get; set; }
    }

    /// <summary>
    /// Handlers set Handled to true to stop the default handling of the property.
    /// </summary>
    public class PropertyCreatedArgs : System.EventArgs
    {
        /// <summary>
        /// The parameterless constructor leaves every other property at its default, so callers
        /// fill them through the setters.
        /// </summary>
        public PropertyCreatedArgs()
        {
            this.Handled = false;
        }

        public PropertyCreatedArgs(AF.ValuePropertyBase vp, AM.IOperatorEditorControlDescription iOECD, string sControlID, AM.IOperatorProperty iOP)
        {
            this.ValueProperty = vp;
            this.ControlDescription = iOECD;
            this.ControlID = sControlID;
            this.OperatorProperties = iOP;
            this.Handled = false;
        }

		public AF.ValuePropertyBase ValueProperty { get; set; }
		public AM.IOperatorEditorControlDescription ControlDescription { get; set; }
		public string ControlID { get; set; }
		public AM.IOperatorProperty OperatorProperties { get; set; }
		public bool Handled { get; set; }
    }

    /// <summary>
    /// Handled starts false and is set to true by a handler that supplies the values.
    /// </summary>
    public class PropertyQueriedArgs : System.EventArgs
    {
        public PropertyQueriedArgs()
        {
            this.Handled = false;
        }

        /// <summary>
        /// The list is kept by reference, so values a handler adds to it are visible to the code
        /// that created these args.
        /// </summary>
        public PropertyQueriedArgs(AF.ValuePropertyBase vp, System.Collections.Generic.IList<AM.ParameterValue> TheList)
        {
            this.ValueProperty = vp;
            this.ValuesList = TheList;
            this.Handled = false;
        }

        public AF.ValuePropertyBase ValueProperty { get; set; }
        public System.Collections.Generic.IList<AM.ParameterValue> ValuesList { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Position gives the time at which the property value was set.
    /// </summary>
    public class PropertySettedArgs : System.EventArgs
    {
        public PropertySettedArgs()
        {
            this.Handled = false;
        }

        /// <summary>
        /// Unlike PropertyCreatedArgs, this constructor takes no control ID, and ControlID is not a
        /// property here.
        /// </summary>
        public PropertySettedArgs(AF.ValuePropertyBase vp, AM.IOperatorEditorControlDescription iOECD, AM.IOperatorProperty iOP, AM.MTime pos)
        {
			this.ValueProperty = vp;
            this.ControlDescription = iOECD;
            this.OperatorProperties = iOP;
            this.Position = pos;
            this.Handled = false;
        }

        public AF.ValuePropertyBase ValueProperty { get; set; }
        public AM.IOperatorEditorControlDescription ControlDescription { get; set; }
        public AM.IOperatorProperty OperatorProperties { get; set; }
        public AM.MTime Position { get; set; }
        public bool Handled { get; set; }
    }
}
