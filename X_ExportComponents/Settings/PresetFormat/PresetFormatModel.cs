/*
 * Connects the export's current operator parameters to an OperatorPropertyBag editor and keeps the
 * two in step. Initialize builds the bag, hooks its creation, query, set and change events, and
 * fetches the transformer service and the root export model, throwing if either is missing. Each
 * export document change picks up the parameter set, editor description and preset. It then
 * rebuilds or refreshes the bag and fills the size and frame-rate preset lists from the
 * transformer's presets. The bag's events translate between parameters and Size or frame-rate
 * editors, and edits become interpolation commands on the export model. Shutdown unhooks
 * everything and must follow Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.AppFramework.WPF;
using System.Collections;
using System.ComponentModel;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Export.Tools;
using System.Windows;
using Braveren.NGStudio.EditorComponents.Export.Settings;
using Braveren.NGStudio.ElromexTools;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.PresetFormat
{
	public class PresetFormatModel : Model, IPresetFormatModel, IModel
	{
        /// <summary>
        /// Captures the dispatcher of the thread that creates the model.
        /// </summary>
        public PresetFormatModel()
		{
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
		}


        IOperatorEditorDescription _operatorEditorDescription;
        IOperatorProperty _operatorProperty;
        IOperatorPreset _operatorPreset;
        public IOperatorEditorDescription OperatorEditorDescription { get { return _operatorEditorDescription; } }
        public IOperatorProperty OperatorProperty { get { return _operatorProperty; } }
        public IOperatorPreset OperatorPreset { get { return _operatorPreset; } }

        public OperatorPropertyBag PropertyBag
        {
            get
            {
                return _operatorPropertyBag;
            }
        }

        public string Description
        {
        	get
        	{
        		return "Preset format model";
        	}
        }

        /// <summary>
        /// Call order matters: the bag and its handlers must exist before the export model's
        /// document-changed handler is attached, since that handler rebuilds the bag. A missing
        /// transformer service or root export model stops initialization with
        /// InvalidOperationException.
        /// </summary>
        override public void Initialize(MVCInfo info)
        {
            _operatorPropertyBag = new OperatorPropertyBag();
            _operatorPropertyBag.Environment = new ConditionEnvironment();
            _operatorPropertyBag.DefaultPropertyCreated += new PropertyCreatedHandler(OnoperatorPropertyBagDefaultPropertyCreated);
            _operatorPropertyBag.PropertyQueried += new PropertyQueriedHander(OnOperatorPropertyBagPropertyQueried);
            _operatorPropertyBag.PropertySetted += new PropertySettedHandler(OnOperatorPropertyBagPropertySetted);
            _operatorPropertyBag.BagChanged += new ValuePropertyBase.ChangeEventHandler(OnOperatorPropertyBagBagChanged);
            _transformerService = PublicInterface.Get<ITransformerService>();
            if (_transformerService == null)
            {
                throw new InvalidOperationException("Can't get TransformerService");
            }
            _exportModel = this.FindRootModel() as IExportModel;
            if (_exportModel == null)
            {
                throw new InvalidOperationException("Can't get ExportModel");
            }
            _exportModel.ExportDocumentChanged += new EventHandler(OnExportModelExportDocumentChanged);
            base.Initialize(info);
        }

        /// <summary>
        /// Wraps a double in the typed value matching the parameter's type. Integer and enumeration
        /// types truncate toward zero, so 29.97 gives 29. Boolean is true for any nonzero value,
        /// and other types give null.
        /// </summary>
        private ParameterValue ParmeterValueFromIParameter(IParameter par, double val)
        {
            if (par.ValueType == ParameterType.Double)
            {
                return new TypedParameterValue<double>(ParameterType.Double, val);
            }
            else if (par.ValueType == ParameterType.Int32)
            {
                return new TypedParameterValue<int>(ParameterType.Int32, (int)val);
            }
            else if (par.ValueType == ParameterType.Boolean)
            {
                return new TypedParameterValue<bool>(ParameterType.Boolean, val != 0);
            }
            else if (par.ValueType == ParameterType.Enumeration)
            {
                return new TypedParameterValue<int>(ParameterType.Enumeration, (int)val);
            }
            return null;
        }

        /// <summary>
        /// Reads the parameter's interpolated value at the given time as a double: doubles and
        /// integers as they are, Booleans as 1 or 0, and any other value type as 0.
        /// </summary>
        private double IParamererToDouble(IParameter par, MTime Position)
        {
            ParameterValue value = par.InterpolatedValue(Position);

            if (value is TypedParameterValue<double>)
            {
                return (value as TypedParameterValue<double>).Value;
            }
            if (value is TypedParameterValue<int>)
            {
                return (value as TypedParameterValue<int>).Value;
            }
            if (value is TypedParameterValue<bool>)
            {
                return (value as TypedParameterValue<bool>).Value ? 1 : 0;
            }
            return 0;
        }

        /// <summary>
        /// Fills an editor from the parameters at e.Position. A Size editor reads its width from
        /// the control's first parameter ID and its height from the second; a frame-rate editor
        /// reads only the first. Handled is set only for these two editor types.
        /// </summary>
        void OnOperatorPropertyBagPropertySetted(object sender, PropertySettedArgs e)
        {
            IOperatorEditorControlDescription editorControlDescription = e.ControlDescription;
            IOperatorProperty operatorProperty = e.OperatorProperties;
            if (e.ValueProperty is ValuePropertySize)
            {
                ValuePropertySize sizeValuePropty = (ValuePropertySize)e.ValueProperty;
                double w = IParamererToDouble( operatorProperty.GetParameter(editorControlDescription.ParameterIDs[0]), e.Position);
                double h = IParamererToDouble( operatorProperty.GetParameter(editorControlDescription.ParameterIDs[1]), e.Position);
                sizeValuePropty.Value = new Size(w,h);
                e.Handled = true;
            }
            if (e.ValueProperty is ValuePropertyFramerate)
            {
                ValuePropertyFramerate sizeValuePropty = (ValuePropertyFramerate)e.ValueProperty;
                double w = IParamererToDouble(operatorProperty.GetParameter(editorControlDescription.ParameterIDs[0]), e.Position);
                sizeValuePropty.Value = w;
                e.Handled = true;
            }
        }
       /// <summary>
       /// Works in reverse of the set handler: it turns an editor's value into the parameter values
       /// list, in the same order as the control's parameter IDs. A Size gives width then height,
       /// and a frame rate gives a single double. Other editor types are left unhandled.
       /// </summary>
       void OnOperatorPropertyBagPropertyQueried(object sender, PropertyQueriedArgs e)
        {
            if (e.ValueProperty is ValuePropertySize)
            {
                ValuePropertySize sizeValuePropty = (ValuePropertySize)e.ValueProperty;
                e.ValuesList = new List<ParameterValue>();
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.Double, sizeValuePropty.Value.Width));
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.Double, sizeValuePropty.Value.Height));
                e.Handled = true;
                return;
            }
            if (e.ValueProperty is ValuePropertyFramerate)
            {
                ValuePropertyFramerate framerateProperty = (ValuePropertyFramerate)e.ValueProperty;
                e.ValuesList = new List<ParameterValue>();
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.Double, framerateProperty.Value));
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Creates custom editors for controls whose type attribute is Framerate or Size, and
        /// leaves other types unhandled. Ranges and defaults come from the operator's numeric
        /// parameter info.
        /// </summary>
        void OnoperatorPropertyBagDefaultPropertyCreated(object sender, PropertyCreatedArgs e)
        {
            string controlType= e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Type);
            IOperatorProperty operatorProperty = e.OperatorProperties;
            IOperatorEditorControlDescription editorDescription = e.ControlDescription;
            string controlId = e.ControlID;

            if (controlType == "Framerate")
            {
                double minFramerate;
                double maxFramerate;
                double defaultFramerate;
                double stepFramerate;
                operatorProperty.GetNumericParameterInfo(editorDescription.ParameterIDs[0], out minFramerate, out maxFramerate, out defaultFramerate, out stepFramerate);
                // _maxFrameratePresetValue holds the largest preset frame rate added by the last
                // InitValueProperty pass over a frame-rate editor. While it is 0, the parameter's
                // own maximum stays.
                if (_maxFrameratePresetValue > 0)
                {
                    maxFramerate = _maxFrameratePresetValue;
                }
                ValuePropertyFramerate framerateValueProperty = new ValuePropertyFramerate(controlId, editorDescription.name, "", true, true, false);
                string hints = editorDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Description);
                if (!string.IsNullOrEmpty(hints))
                {
                    framerateValueProperty.Hint = hints;
                }
                // The enum attribute holds entries like "PAL=25;Film=23.976;Other=x". PAL and Film
                // become presets with values, while Other becomes a label-only preset because its
                // value does not parse. Entries without exactly one '=' are skipped. Invariant
                // culture makes the decimal point independent of the user's locale.
                string enums = editorDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_EnumControl_EnumString);
                // A missing enum attribute is read as an empty list, so no enum presets are
                // added.
                string[] _enums = (enums ?? string.Empty).Split(';');
                foreach (string s in _enums)
                {
                    string[] vals = s.Split('=');
                    if (vals.Length == 2)
                    {
                        string name = vals[0];
                        string value = vals[1];
                        double v = 0.0;
                        if (double.TryParse(value, System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture, out v))
                            framerateValueProperty.AddPreset(name, v, true);
                        else
                            framerateValueProperty.AddPreset(name, true);
                    }
                }
                framerateValueProperty.MinRange = minFramerate;
                framerateValueProperty.MaxRange = maxFramerate;
                framerateValueProperty.Value = defaultFramerate;
                e.ValueProperty = framerateValueProperty;
                e.Handled = true;

            }

           
            if (controlType == "Size")
            {
                double minWidth, minHeight;
                double maxWidth, maxHeight;
                double defaultWidth, defaultHeight;
                double stepWidth, stepHeight;

                // Both the width and the height info must be readable; if either fails, the event
                // is left unhandled and no Size editor is created here.
                if (!(operatorProperty.GetNumericParameterInfo(editorDescription.ParameterIDs[0], out minWidth, out maxWidth, out defaultWidth, out stepWidth) &&
                        operatorProperty.GetNumericParameterInfo(editorDescription.ParameterIDs[1], out minHeight, out maxHeight, out defaultHeight, out stepHeight)))
                {
                    return;
                }

                ValuePropertySize sizeValuePropty = new ValuePropertySize(
                    controlId,
                    editorDescription.name,
                    "",
                    true,
                    true,
                    false);

                string hints = e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Description);
                if (!string.IsNullOrEmpty(hints))
                {
                    sizeValuePropty.Hint = hints;
                }

                // Entries look like "HD=1920x1080": the value splits on 'x' and both halves are
                // trimmed, so "1920 x 1080" also works. A value without 'x', such as "Custom=any",
                // gives a label-only preset. Two parts that fail to parse as integers add nothing.
                string resultions = editorDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_EnumControl_EnumString);
                string[] resultionResults = (resultions ?? string.Empty).Split(';');
                foreach (string s in resultionResults)
                {
                    string[] vals = s.Split('=');
                    if (vals.Length == 2)
                    {
                        string name = vals[0];
                        string value = vals[1];
                        string[] widthAndHeight = value.Split('x');
                        if (widthAndHeight.Length == 2)
                        {
                            int width = 0;
                            int height = 0;
                            string widthString = widthAndHeight[0].Trim();
                            string heightString = widthAndHeight[1].Trim();
                            if (int.TryParse(widthString, out width) && int.TryParse(heightString, out height))
                            {
                                Size size = new Size(width, height);
                                sizeValuePropty.AddPreset(name, size, true);
                            }
                        }
                        else
                        {
                            sizeValuePropty.AddPreset(name, true);
                        }
                    }
                }

                // Without the feature, both maximums are capped at 2048, and the minimum and
                // default are pulled down to fit. Example: a default of 4096x2160 becomes
                // 2048x2048.
                IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
                if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.BMW_USED_IN_DVD_AND_GENERIC))
                {
                    maxWidth = maxHeight = 2048;
                    if (minWidth > maxWidth)
                        minWidth = maxWidth;
                    if (minHeight > maxHeight)
                        minHeight = maxHeight;
                    if (defaultWidth > maxWidth)
                        defaultWidth = maxWidth;
                    if (defaultHeight > maxHeight)
                        defaultHeight = maxHeight;
                }

                sizeValuePropty.MinRange = new Size(minWidth, minHeight);
                sizeValuePropty.MaxRange = new Size(maxWidth, maxHeight);
                sizeValuePropty.Value = new Size(defaultWidth, defaultHeight);

                e.ValueProperty = sizeValuePropty;
                e.Handled = true;
            }

           
        }

        /// <summary>
        /// Removes every handler Initialize attached, so it needs the bag and the export model that
        /// Initialize set.
        /// </summary>
        override public bool Shutdown()
        {
            _operatorPropertyBag.DefaultPropertyCreated -= new PropertyCreatedHandler(OnoperatorPropertyBagDefaultPropertyCreated);
            _operatorPropertyBag.PropertyQueried -= new PropertyQueriedHander(OnOperatorPropertyBagPropertyQueried);
            _operatorPropertyBag.PropertySetted -= new PropertySettedHandler(OnOperatorPropertyBagPropertySetted);
            _operatorPropertyBag.BagChanged -= new ValuePropertyBase.ChangeEventHandler(OnOperatorPropertyBagBagChanged);
            _exportModel.ExportDocumentChanged -= new EventHandler(OnExportModelExportDocumentChanged);
            return base.Shutdown();
        }

        /// <summary>
        /// Picks up the export's parameter set and the transformer's editor description. The bag is
        /// fully rebuilt unless the held preset and the new preset both exist with an equal
        /// PresetID. In that case only values are refreshed and the held preset object is kept.
        /// Preset is raised only when a new non-null preset is taken.
        /// </summary>
        void OnExportModelExportDocumentChanged(object sender, EventArgs e)
        {
            var properties = _exportModel.ExportCollection;
            _operatorProperty = properties.ParameterSet;
            bool forceUpdate = true;
            if (_operatorPreset != null && properties != null && properties.Preset != null)
            {
                forceUpdate = _operatorPreset.PresetID != properties.Preset.PresetID;
            }
            _operatorEditorDescription = _transformerService.CurrentTransformerEditorDescription;            
            if (forceUpdate)
            { 
                _operatorPreset = properties.Preset;
                if (_operatorPreset != null)
                {
                    OnPropertyChanged("Preset");
                }
            }
            UpdatePropertyBag(forceUpdate);
        }

        /// <summary>
        /// Asks the bag which actions belong to the changed editor. Interpolation actions go to the
        /// export model, with the editor's Changing flag as the commit argument. A parameter action
        /// only shows a message box, and anything else is ignored.
        /// </summary>
        void OnOperatorPropertyBagBagChanged(ValuePropertyBase sender, string propertyName)
        {
            object action;
            object toolAction;
            PropertyBag.GetActionsForModifiedProperty(sender, out action, out toolAction);
            if (action is OperatorInterpolationAction[])
            {
                Interpolation((OperatorInterpolationAction[])action, sender.Changing);
            }
            else if (action is OperatorParameterAction)
            {
                System.Windows.Forms.MessageBox.Show("OperatorParameterAction");
            }
        }

        /// <summary>
        /// The success flag filled in by the export model is not read.
        /// </summary>
        public void Interpolation(OperatorInterpolationAction[] actions, bool commit)
        {
            bool success = false;
            _exportModel.ExecuteInterpolationCommand(actions, commit, ref success);
        }

      
      

        void UpdatePropertyBag()
        {
            UpdatePropertyBag(true);
        }

        /// <summary>
        /// First prunes the transformer's preset list. Width and height come from preset parameters
        /// 0 and 1; a value that fails to parse is logged and counts as 0. Without the feature
        /// flag, presets wider than 1920 or taller than 1088 are removed.
        /// </summary>
        void UpdatePropertyBag(bool fullUpdate)
        {
            //get all preset
            IList<IOperatorPreset> availablePresets = _transformerService.CurrentTransformerPresets;
            //clean every preset which size is more than right
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
            for (int i = 0; i < availablePresets.Count; i++)
            {
                //get the presetSize
                int presetWidth = 0;
                if (!int.TryParse(availablePresets[i].GetParameterValue(this.WidthParameterId), out presetWidth))
                {
                    ExportDebug.Write(ExportDebugLevel.Error, "Can't get preset width.");
                }

                int presetHeight = 0;
                if (!int.TryParse(availablePresets[i].GetParameterValue(this.HeightParameterId), out presetHeight))
                {
                    ExportDebug.Write(ExportDebugLevel.Error, "Can't get preset height.");
                }
                Size presetSize = new Size(presetWidth, presetHeight);

                //if featureEnable is (false ) and size is more than HD  (1920 x 1088) we should remove the preset whith bigger size
                if(!pixieHandler.IsFeatureEnabled(PixieFeatureenum.BMW_USED_IN_DVD_AND_GENERIC))
                { 
                    if(presetWidth > 1920 || presetHeight > 1088)
                    {
                        // Stepping i back re-checks the element that moved into this slot.
                        // Example: for 720x576, 3840x2160 and 1920x1080, the second is removed at
                        // i=1 and i returns to 0. The loop then checks 1920x1080 at index 1.
                        availablePresets.RemoveAt(i);
                        i--;
                    }
                }

            }

            // An empty bag is built when there is no parameter set or editor description, or when
            // the current preset is marked not editable (PresetEditable 0). Otherwise fullUpdate
            // chooses between a rebuild from the parameters and a value-only refresh of the
            // existing editors.
            if (OperatorProperty == null || OperatorEditorDescription == null || (OperatorPreset != null && OperatorPreset.PresetEditable == 0))
            {
                PropertyBag.Init(null, null, false, false);
            }
            else if (fullUpdate)
            {
                PropertyBag.Init(OperatorProperty, OperatorEditorDescription, false, false);
            }
            else
            {
                PropertyBag.UpdateValues(OperatorProperty);
            }
            // The top bag is shown expanded and locked open. Preset lists are added to its direct
            // editors and to those of nested bags one level down; deeper levels are not visited.
            if (PropertyBag.TheBag != null)
            {
                PropertyBag.TheBag.IsExpanded = true;
                PropertyBag.TheBag.CanCollapse = false;
                foreach (ValuePropertyBase vp in PropertyBag.TheBag.ValuePropertyList)
                {
                    //filter the predefine the presets
                    if (availablePresets != null && availablePresets.Count > 0)
                    {
                        InitValueProperty(vp, availablePresets);
                    }
                    if (vp is ValuePropertyBag)
                    {
                        ValuePropertyBag bag = (ValuePropertyBag)vp;                        
                        bag.IsExpanded = true;
                        bag.CanCollapse = false;
                        foreach (ValuePropertyBase vpb in bag.ValuePropertyList)
                        {
                            //filter the predefine the presets
                            if (availablePresets != null && availablePresets.Count > 0)
                            {
                                InitValueProperty(vpb, availablePresets);
                            }
                        }
                    }
                }
            }
            // Raised on every update, including the empty-bag case.
            OnPropertyChanged("PropertyBag");
        }

        /// <summary>
        /// Adds the filtered transformer presets to one editor's preset list, skipping any already
        /// present.
        /// </summary>
        void InitValueProperty(ValuePropertyBase valueProperty, IList<IOperatorPreset> availablePresets)
        {
            if (valueProperty is ValuePropertySize)
            {
                ValuePropertySize presetValueProperty = valueProperty as ValuePropertySize;

                foreach (IOperatorPreset preset in availablePresets)
                {
				    int w = 0;
			    	if (!Int32.TryParse(preset.GetParameterValue(WidthParameterId), out w))
			    	{
				    	ExportDebug.Write(ExportDebugLevel.Error, "Can't get preset width.");
			    	}

                    int h = 0;
			    	if (!Int32.TryParse(preset.GetParameterValue(HeightParameterId), out h))
			    	{
				    	ExportDebug.Write(ExportDebugLevel.Error, "Can't get preset height.");
			    	}
			    	
				    var size = new Size(w, h);

                    // A preset such as 1280x720 is listed as "1280 x 720" unless that size is
                    // already present.
                    if (!presetValueProperty.IsPresetExist(size))
                    {
                        presetValueProperty.AddPreset(string.Format("{0} x {1}", size.Width, size.Height), size, false);
                    }
                }
                
            }
            if (valueProperty is ValuePropertyFramerate)
            {
                ValuePropertyFramerate framerateValueProperty = valueProperty as ValuePropertyFramerate;
                 // The maximum is reset for each frame-rate editor and ends as the largest frame
                 // rate added to it. DefaultPropertyCreated later uses it as the editor's upper
                 // range.
                 _maxFrameratePresetValue = 0;
                foreach (IOperatorPreset preset in availablePresets)
                {
                    double framerate = 25;
                    if (!double.TryParse( preset.GetParameterValue(FramerateParameterId), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out framerate))
                    {
                        ExportDebug.Write(ExportDebugLevel.Error, "Can't get preset framerate.");
                    }
                    // Only frame rates inside the editor's current range and not yet present are
                    // added and counted. Example: presets of 25, 50 and 60 with a range of 1 to 50
                    // add 25 and 50, leaving the maximum at 50.
                    if (!framerateValueProperty.IsPresetExist(framerate) && framerate <= framerateValueProperty.MaxRange && framerate >= framerateValueProperty.MinRange)
                    {
                        if (framerate > _maxFrameratePresetValue)
                        {
                            _maxFrameratePresetValue = framerate;
                        }
                        framerateValueProperty.AddPreset(string.Format("{0}", framerate), framerate, false);
                    }
                }
                
            }
        }
        

        Braveren.TaltaNia.ITransformerService _transformerService;
        /// <summary>
        /// Parameter indices read from each transformer preset for width, height and frame rate.
        /// </summary>
        int WidthParameterId = 0;
        int HeightParameterId = 1;
        int FramerateParameterId = 30;
        IExportModel _exportModel;
        OperatorPropertyBag _operatorPropertyBag;
        /// <summary>
        /// Written by InitValueProperty and read by DefaultPropertyCreated to cap the frame-rate
        /// range.
        /// </summary>
        double _maxFrameratePresetValue;
        Dispatcher _dispatcher;
	}
}
