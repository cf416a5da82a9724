/*
 * Builds a tree of value properties from an operator's editor description and keeps it in step
 * with the operator's parameters both ways. Init resolves the description, and DoInit walks its
 * groups, tool lists and controls, creating at most one property per control and recording which
 * parameter IDs and bags belong to it. SetValues repeats that walk in the same order, writing
 * values at CurrentPos and applying conditions, so both walks must stay in lockstep. Bag edits
 * arrive in OnBagChanged, which serves the panel triggers and tools and forwards the rest through
 * BagChanged; GetActionsForModifiedProperty turns a changed property into keyframe or parameter
 * actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Holds one panel's state between calls: the bag and all lookup maps are replaced on every
    /// Init that reaches DoInit, while GroupUsageList, GroupUsageAction, Environment and the
    /// position survive re-initialisation.
    /// </summary>
    public class OperatorPropertyBag
    {
        /// <summary>
        /// Chooses how ExcludeGroup treats GroupUsageList; only the six-argument Init sets it, so a
        /// later call of a shorter Init overload keeps the earlier list and action.
        /// </summary>
        public enum GroupUsageActions
        {
            None,
            Include,
            Exclude
        }

        #region members
        /// <summary>
        /// Fetched once in the constructor; both Init overloads refresh the property through it,
        /// and the ID overload also resolves the description with it.
        /// </summary>
        protected IOperatorManager _opMan;
        private IOperatorProperty _iEP;
        private IOperatorEditorDescription _iEED;
        /// <summary>
        /// Copied from Init and handed to each ExtendedParameterValueProperty wrapper built in
        /// DoInitControl; it has no effect when ExtendedParameters is false.
        /// </summary>
        private bool _EnableKeyframing;
        /// <summary>
        /// Timeline position at which parameter values are read and conditions checked; the
        /// constructor sets it to zero and CurrentPos keeps it non-negative.
        /// </summary>
        private MTime pos = MTime.Unassigned;
        private IConditionEnvironment _environment;
        private List<string> GroupUsageList;
        private GroupUsageActions GroupUsageAction;

        /// <summary>
        /// Set while SetValues writes model values and while a locked partner is copied, so
        /// OnBagChanged does not pass those writes on through BagChanged.
        /// </summary>
        private bool _bSuppressNotify;
        private ValuePropertyBag _bag;
        /// <summary>
        /// Every created property in creation order, stored before any
        /// ExtendedParameterValueProperty wrapping; SetControlValues reaches entries by a running
        /// index rather than by ID.
        /// </summary>
        private List<ValuePropertyBase> _BagProps;
        /// <summary>
        /// Maps a property ID to all parameter IDs it writes, including appended font, colour and
        /// alpha IDs, in the order the value readers and writers expect.
        /// </summary>
        private MultiMap<string, int> _Bag2FX;
        /// <summary>
        /// Only groups that ended up with at least one property have an entry here.
        /// </summary>
        private Dictionary<IOperatorEditorGroupDescription, ValuePropertyBag> _SubBags;
        /// <summary>
        /// Maps each parameter ID to the bag that holds a control using it; tools open and fold
        /// these bags.
        /// </summary>
        private MultiMap<int, ValuePropertyBag> _FX2Bag;
        /// <summary>
        /// All tool triggers of the current bag; a click on any of them first deactivates every one
        /// in this list.
        /// </summary>
        private List<ToolPropertyTrigger> _BagTools;
        private Dictionary<ToolPropertyTrigger, ValuePropertyBag> _Tool2Bag;
        /// <summary>
        /// The tool currently on and the group bag it belongs to; both are null while no tool is
        /// active, and OnBagChanged watches that bag's IsExpanded to end the tool.
        /// </summary>
        private ValuePropertyBase _activeToolGroup;
        private ToolPropertyTrigger _activeTool;
        /// <summary>
        /// Panel-wide triggers appended after the elements; each is created only when the
        /// description asks for it, and OnBagChanged routes their events to the Query events
        /// instead of BagChanged.
        /// </summary>
        private ValuePropertyTrigger _customEditProp;
        private ValuePropertyTrigger _customAutomaticProp;
        private ValuePropertyTrigger _customStabilizeProp;
        #endregion

        #region ctor
        /// <summary>
        /// Leaves the bag unbuilt; TheBag stays null and setting CurrentPos reads nothing until an
        /// Init call supplies a property and a description.
        /// </summary>
        public OperatorPropertyBag()
        {
            _iEP = null;
            _iEED = null;
            _opMan = PublicInterface.Get<IOperatorManager>();
            pos = MTime.Zero;
        }
        #endregion
        /// <summary>
        /// Passed to every group and control CheckConditions call; a new value takes effect at the
        /// next SetValues, for example through CurrentPos or UpdateValues.
        /// </summary>
        public IConditionEnvironment Environment
        {
            get { return _environment; }
            set { _environment = value; }
        }

        bool ExcludeGroup(IOperatorEditorGroupDescription group)
        {
            // With no usage list or action every group is kept; Include keeps only listed usages,
            // Exclude drops them.
            if (GroupUsageAction == GroupUsageActions.None || GroupUsageList == null || GroupUsageList.Count == 0)
                return false;
            else
            {
                if (GroupUsageAction == GroupUsageActions.Include)
                    return !GroupUsageList.Contains(group.usage);
                else if (GroupUsageAction == GroupUsageActions.Exclude)
                    return GroupUsageList.Contains(group.usage);
            }
            return false;
        }

        public MTime CurrentPos
        {
            get
            {
                return pos;
            }
            // Setting the position always re-reads the whole bag, even when the value is
            // unchanged; for example -5 becomes zero and the values at zero are loaded.
            set
            {
                pos = value;
                // no negative timestamps allowed
                if (pos < 0)
                    pos = MTime.Zero;
                SetValues();
                ResDebug.wPrintf(20, 20, "EffectPropertyModel.CurrentPos.Set: " + pos.ToString() + "\n");
            }
        }

        /// <summary>
        /// Null until Init resolves a description, and again after an Init that found none or was
        /// given none.
        /// </summary>
        public IList<IOperatorPreset> Presets
        {
            get
            {
                if (_iEED == null) return null;
                else return _iEED.Presets;
            }
        }

                    #region static helper functions
        /// <summary>
        /// Builds a double or an int property for one parameter of a control, chosen by the
        /// parameter's value type, and returns null when the parameter reports no numeric info.
        /// </summary>
        public static ValuePropertyBase CreateNumericProperty(IOperatorProperty iEP, IOperatorEditorControlDescription control, string ctrlUID, int iParamIdx, bool bSoftBounds, string hint)
        {
            double dMin, dMax, dDefault, dGranularity;
            if (iEP.GetNumericParameterInfo(control.ParameterIDs[iParamIdx], out dMin, out dMax, out dDefault, out dGranularity))
            {
                ValuePropertyBase res = null;
                // Soft bounds are applied before the property is built, so its range, and the
                // linear converter's real range taken from it, already include them.
                if (bSoftBounds)
                    GetSoftBounds(control, ref dMin, ref dMax);

                dGranularity = GetControlGranularity(control, dGranularity);

                IParameter iPar = iEP.GetParameter(control.ParameterIDs[iParamIdx]);
                if (iPar.ValueType == ParameterType.Double)
                {
                    res = new ValuePropertyDouble(ctrlUID, control.name, hint, dMin, dMax, dDefault, dGranularity, true, true, false, null, null);
                    AddDoubleValueConverters(res as ValuePropertyDouble, control);
                }
                else
                {
                    // The int property takes truncated bounds and default, so for example a max of
                    // 9.9 becomes 9 and a default of -0.5 becomes 0.
                    res = new ValuePropertyInt(ctrlUID, control.name, hint, (int)dMin, (int)dMax, (int)dDefault, true, true, false, null, null);
                    AddIntValueConverters(res as ValuePropertyInt, control);
                }
                // now apply "Unit" description to value property
                string sUnit = control.GetAttribute(Braveren.TaltaNia.OperatorXMLTags.UIDesc_Editor_DoubleControl_Unit);

                if (res != null && !String.IsNullOrEmpty(sUnit))
                {
                    res.Unit = sUnit;
                }

                return res;
            }
            return null;
        }

        /// <summary>
        /// Writes the parameter's interpolated value at Position into BagItem, which must be a
        /// ValuePropertyDouble for a Double parameter and a ValuePropertyInt for an Int32 one; an
        /// int value is truncated, so 3.8 is stored as 3. Returns false for a missing parameter or
        /// any other type.
        /// </summary>
        public static bool SetNumericProperty(IOperatorProperty iEP, int ParamID, MTime Position, ValuePropertyBase BagItem)
        {
            IParameter iPar = iEP.GetParameter(ParamID);
            if (iPar == null)
                return false;
            if (iPar.ValueType == ParameterType.Double)
            {
                (BagItem as ValuePropertyDouble).Value = IParamererToDouble(iPar, Position);
                return true;
            }
            else if (iPar.ValueType == ParameterType.Int32)
            {
                (BagItem as ValuePropertyInt).Value = (int)IParamererToDouble(iPar, Position);
                return true;
            }

            return false;
        }
        #endregion

        #region public interface for event UI -> manager -> data
        // item property -> data
        public event PropertyCreatedHandler DefaultPropertyCreated;
        /// <summary>
        /// Raised before any value is read back from a property; when handled, its value list is
        /// used as is and the parameter-based conversion is skipped.
        /// </summary>
        public event PropertyQueriedHander PropertyQueried;
        /// <summary>
        /// Raised for each property SetControlValues visits; when handled, the built-in value write
        /// is skipped but conditions are still applied and the index still advances.
        /// </summary>
        public event PropertySettedHandler PropertySetted;

        #endregion

        #region interface manager -> UI
        /// <summary>
        /// Null before the first Init, after an Init with a null property, and after an Init whose
        /// description was missing.
        /// </summary>
        public ValuePropertyBag TheBag
        {
            get { return _bag; }
        }
        
        /// <summary>
        /// An EditorDescriptionID of zero asks the manager for the property's default description;
        /// any other value selects that description.
        /// </summary>
        public bool Init(IOperatorProperty iEP, int EditorDescriptionID, bool ExtendedParameters, bool EnableKeyframing)
        {
            // Unhooks the old bag so it no longer reaches OnBagChanged after re-init.
            if (_bag != null)
                _bag.ChangeEvent -= new ValuePropertyBase.ChangeEventHandler(OnBagChanged);

            _iEP = iEP;

            // delete bag on missing iep of iep editor description
            if (_iEP == null)
            {
                _bag = null;
                _iEED = null;
                // A missing property clears the panel and counts as success; only a missing
                // description returns false.
                return true;
            }

            // update the iep with current values
            _iEP = _opMan.GetUpdatedOperatorProperties(_iEP);

            // init with creating iEED
            if (EditorDescriptionID == 0)
                _iEED = _opMan.GetEditorDescription(iEP.ID);
            else
                _iEED = _opMan.GetEditorDescription(iEP.ID, EditorDescriptionID);

            // A missing description clears the property too, so SetValues and UpdateValues then do
            // nothing until the next Init.
            if (_iEED == null)
            {
                _bag = null;
                _iEP = null;
                return false;
            }

            return DoInit(ExtendedParameters, EnableKeyframing);
        }
        /// <summary>
        /// Takes the description directly; a null in either argument clears the bag and returns
        /// true, unlike the ID overload, which returns false for a missing description.
        /// </summary>
        public bool Init(IOperatorProperty iEP, IOperatorEditorDescription iEED, bool ExtendedParameters, bool EnableKeyframing)
        {
            if (_bag != null)
                _bag.ChangeEvent -= new ValuePropertyBase.ChangeEventHandler(OnBagChanged);

            // init with ieps only
            _iEP = iEP;
            _iEED = iEED;
            if (_iEP == null || _iEED == null)
            {
                _bag = null;
                _iEP = null;
                _iEED = null;
                return true;
            }

            // update the iep with current values
            _iEP = _opMan.GetUpdatedOperatorProperties(_iEP);

            return DoInit(ExtendedParameters, EnableKeyframing);
        }

        /// <summary>
        /// The list and action are stored before delegating, so ExcludeGroup uses them during this
        /// build and in every later SetValues.
        /// </summary>
        public bool Init(IOperatorProperty iEP, IOperatorEditorDescription iEED, bool ExtendedParameters, bool EnableKeyframing, List<string> UsageList, GroupUsageActions UsageAction)
        {
            this.GroupUsageList = UsageList;
            GroupUsageAction = UsageAction;
            return Init(iEP, iEED, ExtendedParameters, EnableKeyframing);
        }
        

/// <summary>
/// Builds one sub-bag per group, recursing into nested groups, tool lists and controls; any child
/// failure aborts the whole group. Empty groups are never added and not recorded in _SubBags.
/// </summary>
private bool DoInitGroup(IOperatorEditorGroupDescription Group, ValuePropertyBag parentbag, ref int iControlIdx, bool ExtendedParameters)
        {
            // An excluded group adds nothing and uses no control index, and SetGroupValues skips
            // it the same way, which keeps the property walk aligned with the build.
            if (ExcludeGroup(Group))
                return true;
            ValuePropertyBag curbag = new ValuePropertyBag(Group.name);
            // Label groups stay open and cannot be folded.
            if (Group.usage == "Label")
            {
                curbag.IsExpanded = true;
                curbag.CanCollapse = false;
            }

            // Elements are handled in order; nested groups receive this group's bag as parent, so
            // an empty subgroup adds no bag inside it.
            foreach (IOperatorEditorElement element in Group.Elements)
            {
                bool bRes = false;
                if (element is IOperatorEditorGroupDescription)
                    bRes = DoInitGroup(element as IOperatorEditorGroupDescription, curbag, ref iControlIdx, ExtendedParameters);
                else if (element is IOperatorEditorToolsDescription)
                    bRes = DoInitTools(element as IOperatorEditorToolsDescription, curbag, ref iControlIdx, ExtendedParameters);
                else if (element is IOperatorEditorControlDescription)
                    bRes = DoInitControl(element as IOperatorEditorControlDescription, curbag, ref iControlIdx, ExtendedParameters);
                if (bRes == false)
                    return false;
            }
            // Only non-empty groups get an entry in _SubBags; SetGroupValues checks ContainsKey
            // for this reason.
            if (!curbag.IsEmpty)
            {
                // Locks are created only once the group's properties exist, and SetGroupValues
                // refreshes them with UpdateLocks after each value pass.
                curbag.CreateLocks();
                _SubBags[Group] = curbag;
                parentbag.AddProperty(curbag);
            }

            return true;
        }

        /// <summary>
        /// Unlike groups, a tool list's bag is added to the parent even when it holds no tool, and
        /// elements that are not tool descriptions are passed over. Because the debug-level return
        /// comes before any tool is counted, later control IDs depend on that level: a control
        /// after a list of two tools is ctrl_3 with it on and ctrl_1 with it off.
        /// </summary>
        private bool DoInitTools(IOperatorEditorToolsDescription Tools, ValuePropertyBag parentbag, ref int iControlIdx, bool ExtendedParameters)
        {
            // Tool lists are built only when this debug user level is on; otherwise they are
            // skipped entirely.
            if (! ResDebug.Is_wPrintf_User_Level_Active(168,0))
                return true;

            ValuePropertyBag curbag = new ValuePropertyBag(Tools.name);
            curbag.IsExpanded = true;
            curbag.CanCollapse = false;
            foreach (IOperatorEditorElement element in Tools.Elements)
            {
                bool bRes = true;
                if (element is IOperatorEditorToolDescription)
                    bRes = DoInitTool(element as IOperatorEditorToolDescription, curbag, parentbag, ref iControlIdx, ExtendedParameters);
                if (bRes == false)
                    return false;
            }
                
            {
                curbag.CreateLocks();
                parentbag.AddProperty(curbag);
            }

            return true;
        }

        /// <summary>
        /// Creates one trigger per tool with at least one parameter ID, wired to OnActivateTool;
        /// tools add nothing to _BagProps or _Bag2FX, so the value walk never visits them.
        /// </summary>
        private bool DoInitTool(IOperatorEditorToolDescription tool, ValuePropertyBag parentbag, ValuePropertyBag masterParentGroup, ref int iControlIdx, bool ExtendedParameters)
        {
            // Tools consume a control index just like controls, so the "ctrl_N" IDs depend on
            // tools being counted.
            iControlIdx++;

            // the control is empty... do nothing
            if (tool.ParameterIDs.Count == 0)
                return true;

            // normal description
            string hint = tool.description;
            if (String.IsNullOrEmpty(hint))
                hint = tool.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Description);
            ToolPropertyTrigger tpt = new ToolPropertyTrigger(tool, hint, new ValuePropertyBase.ChangeEventHandler(OnActivateTool));

            if (tpt != null)
            {
                tpt.NameVisible = false;
                _BagTools.Add(tpt);
                // Stores the enclosing group bag, not the tool bag, so that folding that group can
                // end the tool.
                _Tool2Bag[tpt] = masterParentGroup;
                parentbag.AddProperty(tpt);
            }

            return true;
        }

        /// <summary>
        /// Turns a tool off and raises QueryActivateTool with false; inactive or null tools are
        /// ignored.
        /// </summary>
        private void DeactivateTool(ToolPropertyTrigger tool)
        {
            if (tool == null || !tool.Active) return;
            // collapse if was expanded
            if (tool.Collapse)
            {
                IOperatorEditorToolDescription dsc = tool.Tool;
                foreach (int id in dsc.ParameterIDs)
                {
                    // _FX2Bag holds the bag of every control using this parameter ID, so one ID
                    // can expand several groups.
                    foreach (ValuePropertyBag e in _FX2Bag[id])
                    {
                        if (e.IsExpanded)
                        {
                            e.IsExpanded = false;
                        }
                    }
                }
            }
            // State is cleared before the event is raised, so a handler sees no active tool.
            tool.Active = false;
            _activeTool = null;
            _activeToolGroup = null;
            if (QueryActivateTool != null)
                QueryActivateTool(tool, new GenericEventArgs<bool>(false));
        }

        /// <summary>
        /// Opens every folded bag tied to the tool's parameters, remembers in Collapse whether it
        /// opened any, marks the tool as the active one and raises QueryActivateTool with true; an
        /// already active tool is left alone.
        /// </summary>
        private void ActivateTool(ToolPropertyTrigger tool)
        {
            if (tool == null || tool.Active)
                return;
            // expand if possible...
            bool bCollapse = false;
            IOperatorEditorToolDescription dsc = tool.Tool;
            foreach (int id in dsc.ParameterIDs)
            {
                foreach (ValuePropertyBag e in _FX2Bag[id])
                {
                    if (!e.IsExpanded)
                    {
                        e.IsExpanded = true;
                        bCollapse = true;
                    }
                }
            }

            tool.Collapse = bCollapse;
            tool.Active = true;
            _activeTool = tool;
            _activeToolGroup = _Tool2Bag[tool];
            if (QueryActivateTool != null)
                QueryActivateTool(tool, new GenericEventArgs<bool>(true));
        }

        /// <summary>
        /// Only the Trigger change acts; a click on an inactive tool turns every tool off and then
        /// the clicked one on, so at most one tool is active at a time.
        /// </summary>
        private void OnActivateTool(ValuePropertyBase sender, string propertyname)
        {
            ToolPropertyTrigger tpt = sender as ToolPropertyTrigger;
            if (propertyname == "Trigger")
            {
                // Read before the loop below, which deactivates every tool including this one;
                // clicking the active tool thus just turns it off.
                bool bActive = !tpt.Active;
                foreach (ToolPropertyTrigger tptother in _BagTools)
                    DeactivateTool(tptother);

                if (bActive)
                {
                    ActivateTool(tpt);
                }
            }
        }

        /// <summary>
        /// Creates at most one property per control, records its parameter and bag mappings, and
        /// may wrap it for extended parameters; every path returns true.
        /// </summary>
        private bool DoInitControl(IOperatorEditorControlDescription control, ValuePropertyBag parentbag, ref int iControlIdx, bool ExtendedParameters)
        {
            // The index advances before the empty check, so empty controls still use up an ID and
            // keep later IDs stable.
            iControlIdx++;
            // The counter is shared across the whole build, so IDs are unique within one bag; for
            // example after one top-level control, the second control inside the following group
            // is ctrl_3.
            string ctrlUID = "ctrl_" + iControlIdx.ToString();
            // the control is empty... do nothing
            if (control.ParameterIDs.Count == 0)
                return true;


            // Ps2.0 values also need data
            List<int> XmlAttachedParIds = new List<int>(control.ParameterIDs);


            ValuePropertyBase res = null;
            double dMin, dMax, dDefault, dGranularity;


            string hint = control.description;
            if (String.IsNullOrEmpty(hint))
                hint = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Description);

            switch (control.Type)
            {
                // Unknown controls get no default property here but still go to
                // DefaultPropertyCreated below.
                case ControlType.Unknown:
                    break;
                case ControlType.Numeric:
                    res = CreateNumericProperty(_iEP, control, ctrlUID, 0, true, hint);
                    if (res != null)
                        res.Hint = hint;
                    break;

                case ControlType.Boolean:
                    if (!_iEP.GetNumericParameterInfo(control.ParameterIDs[0], out dMin, out dMax, out dDefault, out dGranularity))
                        break;
                    // Any non-zero default counts as true, so for example a default of 0.5 starts
                    // the box checked.
                    res = new ValuePropertyBool(ctrlUID, control.name, hint, (dDefault == 0) ? false : true, true, true, false, null, null);
                    break;

                case ControlType.EnumList:
                case ControlType.EnumDropDown:
                    {
                        // If the first parameter reports no numeric info, no property is made for
                        // this control.
                        if (!_iEP.GetNumericParameterInfo(control.ParameterIDs[0], out dMin, out dMax, out dDefault, out dGranularity))
                            break;
                        ValuePropertyMappedItemList valenum = new ValuePropertyMappedItemList(ctrlUID, control.name, hint, true, true, false, null, null);
                        string sEnumString = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_EnumControl_EnumString);

                        // Item order follows the string; with no mapping values the selected index
                        // is taken directly.
                        string[] EnumStrings = sEnumString.Split(';');
                        foreach (string sItem in EnumStrings)
                            valenum.AddItem(sItem);

                        int[] mapping = GetEnumValues(control);
                        valenum.Mapping = mapping;
                        // The default is set through the mapping, so it must be one of the mapped
                        // values.
                        valenum.MappedSelectedItem = (int)dDefault;
                        valenum.DefaultItem = (int)dDefault;

                        res = valenum;
                    }
                    break;
                case ControlType.String:
                    {
                        ushort Lines = 1;
                        // create property to append to!
                        string txtLines = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_StringControl_Lines);
                        // A missing or bad line count falls back to one line; a max of 0
                        // characters is passed for missing or bad input.
                        if (!String.IsNullOrEmpty(txtLines) && !ushort.TryParse(txtLines, NumberStyles.Number, CultureInfo.InvariantCulture, out Lines))
                            Lines = 1;
                        int MaximumChars = 0;
                        string txtMaxChars = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_StringControl_MaxChars);
                        if (!String.IsNullOrEmpty(txtMaxChars) && !int.TryParse(txtMaxChars, NumberStyles.Number, CultureInfo.InvariantCulture, out MaximumChars))
                            MaximumChars = 0;
                        // Starts with empty text; the first SetValues fills in the parameter's
                        // value.
                        res = new ValuePropertyString(ctrlUID, control.name, hint, "", true, true, false,false, null, Lines, MaximumChars, null);

                        string FontIDs = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_StringControl_FontIDs);
                        // Without font IDs the control stays a plain string property.
                        if (String.IsNullOrEmpty(FontIDs) || res == null)
                            break;
                        ValuePropertyTextAndFontValue txtfont = new ValuePropertyTextAndFontValue();
                        List<int> PSIDs;
                        BraverenFontAttributeEditMask EditMask;
                        string ColorSpaceHint;
                        // If font setup fails the plain string property is kept.
                        if (!InitValuePropertyTextAndFontValue(FontIDs, control, out PSIDs, out EditMask, out ColorSpaceHint))
                            break;
                        txtfont.Text = res as ValuePropertyString;
                        // the color space hint comes from InitValuePropertyTextAndFontValue, since the color may be part of PSIDs
                        txtfont.ColorSpaceHint = ColorSpaceHint;
                        // The wrapper reuses ctrlUID, so the _Bag2FX entry recorded below and the
                        // lookup in SetTextAndFont find it under the same ID as the inner string
                        // property.
                        res = new ValuePropertyTextAndFont(ctrlUID, control.name, hint, txtfont, true, true, false, false, null, null, EditMask);

                        // The ID list becomes the control's IDs, then font IDs in mask order, then
                        // colour and alpha; the text-and-font readers walk it from index 1, so the
                        // control's own list is expected to hold just the text parameter.
                        XmlAttachedParIds.AddRange(PSIDs);
                        break;
                    }

                case ControlType.Color:
                    {
                        // A colour needs exactly three parameter IDs (R, G, B); alpha is never in
                        // this list but comes only from the separate alpha ID attribute and is
                        // appended to XmlAttachedParIds, giving 4 IDs for the value round trip.
                        if (control.ParameterIDs.Count != 3)
                            break;
                        double AlphaValue = 255;
                        double dRed, dGreen, dBlue;
                        // Only the three defaults are kept; the min, max and granularity outputs
                        // are overwritten by each call and not used.
                        if (!_iEP.GetNumericParameterInfo(control.ParameterIDs[0], out dMin, out dMax, out dRed, out dGranularity)
                             || !_iEP.GetNumericParameterInfo(control.ParameterIDs[1], out dMin, out dMax, out dGreen, out dGranularity)
                             || !_iEP.GetNumericParameterInfo(control.ParameterIDs[2], out dMin, out dMax, out dBlue, out dGranularity))
                            break;

                        // AlphaValue becomes the alpha parameter's default when an alpha ID is
                        // found, and stays 255 when the attribute is empty.
                        int AlphaID = GetAlphaID(control, ref AlphaValue);
                        bool HasAlpha = (AlphaID != -1);

                        string ColorSpaceHint = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_ColorControl_ColorSpace);
                        // The initial colour comes from the parameters' defaults and is replaced
                        // by the actual values in SetValues.
                        Color col = ParamsToColor(ColorSpaceHint, HasAlpha, AlphaValue, dRed, dGreen, dBlue);
                        res = new ValuePropertyColor(ctrlUID, control.name, hint, col,
                            true, true, false, false, null, null);
                        (res as ValuePropertyColor).ColorSpaceHint = ColorSpaceHint;

                        if (!HasAlpha)
                            break;
                        (res as ValuePropertyColor).ModifyAlpha = true;
                        XmlAttachedParIds.Add(AlphaID);
                    }
                    break;
                case ControlType.Input:
                    // Input controls need no parameter info, so a property is always made for them
                    // here.
                    res = new InputValueproperty(ctrlUID, control.name, hint, null, true, true, false, "DropZone", null);
                    // Matching ignores case and looks for each word anywhere in the text; for
                    // example "Video, Photo" allows video and stills but not audio.
                    string sAllowedMedia = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_InputControl_Media);
                    if (!String.IsNullOrEmpty(sAllowedMedia) && res is InputValueproperty)
                    {
                        (res as InputValueproperty).AllowedMedia = 0;
                        // AllowedMedia starts empty, so text with none of these words accepts no
                        // media.
                        if (sAllowedMedia.ToLower().Contains("video")) (res as InputValueproperty).AllowedMedia |= DropZoneControlMedia.Video;
                        if (sAllowedMedia.ToLower().Contains("audio")) (res as InputValueproperty).AllowedMedia |= DropZoneControlMedia.Audio;
                        if (sAllowedMedia.ToLower().Contains("photo")) (res as InputValueproperty).AllowedMedia |= DropZoneControlMedia.Still;
                    }
                    break;
                // Unknown control types are skipped without a property or a control index entry
                // for propcount.
                default:
                    return true;
            }

            // create?
            if (DefaultPropertyCreated != null)
            {
                PropertyCreatedArgs e = new PropertyCreatedArgs(res, control, ctrlUID, _iEP);
                DefaultPropertyCreated(this, e);
                // A handler may replace the property, including with null, which then skips adding
                // it.
                if (e.Handled)
                    res = e.ValueProperty;
            }

            // A null property, whether from a failed lookup or from a handler, records no mappings
            // and adds nothing to the bag.
            if (res != null)
            {
                res.LockID = control.LockID;
                _BagProps.Add(res);
                // Maps the inner property's ID to all parameter IDs; the wrapper below keeps the
                // inner ID, which GetParameterIDForValueProperty relies on.
                _Bag2FX.Add(res.ID, XmlAttachedParIds);
                // Top-level controls map to the root bag, so a tool on their parameters may open
                // or fold the root.
                foreach (int protoid in XmlAttachedParIds)
                    _FX2Bag.Add(protoid, parentbag);

                // extened?
                if (ExtendedParameters && control.Type != ControlType.Unknown && (control.Type != ControlType.Input))
                {
                    IParameter iPar = _iEP.GetParameter(control.ParameterIDs[0]);
                    res = new ExtendedParameterValueProperty(res, iPar, _EnableKeyframing);
                }

                // The parent holds the wrapper when one was made, while _BagProps keeps the inner
                // property.
                parentbag.AddProperty(res);
            }
            return true;
        }

        /// <summary>
        /// Builds the bag from scratch, appends the optional panel triggers after the elements,
        /// loads values once and then subscribes to changes; it always returns true.
        /// </summary>
        private bool DoInit(bool ExtendedParameters, bool EnableKeyframing)
        {
            _EnableKeyframing = EnableKeyframing;
            // All maps are rebuilt on each init, so properties from an earlier init are dropped.
            _bag = new ValuePropertyBag(_iEED.name);

            _BagProps = new List<ValuePropertyBase>();
            _SubBags = new Dictionary<IOperatorEditorGroupDescription, ValuePropertyBag>();
            _Bag2FX = new MultiMap<string, int>();

            _BagTools = new List<ToolPropertyTrigger>();
            _FX2Bag = new MultiMap<int, ValuePropertyBag>();
            _Tool2Bag = new Dictionary<ToolPropertyTrigger, ValuePropertyBag>();

            // Starts at zero so the first counted control or tool becomes ctrl_1.
            int iControlIdx = 0;
            IList<IOperatorEditorElement> Elements = _iEED.Elements;
            if (Elements != null)
            {
                // Return values of the per-element builders are not checked here; a top-level
                // group that returns false just leaves its bag out.
                foreach (IOperatorEditorElement element in Elements)
                {
                    if (element is IOperatorEditorGroupDescription)
                    {
                        DoInitGroup(element as IOperatorEditorGroupDescription, _bag, ref iControlIdx, ExtendedParameters);
                    }
                    else if (element is IOperatorEditorControlDescription)
                    {
                        DoInitControl(element as IOperatorEditorControlDescription, _bag, ref iControlIdx, ExtendedParameters);
                    }
                    else if (element is IOperatorEditorToolsDescription)
                    {
                        DoInitTools(element as IOperatorEditorToolsDescription, _bag, ref iControlIdx, ExtendedParameters);
                    }
                }
            }

            // custom ui button with localized strings
            if (_iEED.CustomEditor != CustomEditorType.None)
            {
                string CustomLabel = "Plug-In";
                if (Application.Current.Resources.Contains("LabelCustomUI"))
                    CustomLabel = Application.Current.Resources["LabelCustomUI"] as string;

                string CustomCaption = "Open...";
                if (Application.Current.Resources.Contains("CaptionCustomUI"))
                    CustomCaption = Application.Current.Resources["CaptionCustomUI"] as string;

                string CustomHint = "Open custom UI";
                if (Application.Current.Resources.Contains("ToolTipCustomUI"))
                    CustomHint = Application.Current.Resources["ToolTipCustomUI"] as string;

                _customEditProp = new ValuePropertyTrigger(CustomLabel, CustomHint, CustomCaption, true, true, false, null, null);
                _customEditProp.NameVisible = false;
                _bag.Add(_customEditProp);
            }
            // automatic
            if (_iEED.IsAutomaticActive)
            {
                string AutomaticCaption = "Automatic";
                if (Application.Current.Resources.Contains("CaptionAutomaticUI"))
                    AutomaticCaption = Application.Current.Resources["CaptionAutomaticUI"] as string;

                string AutomaticHint = "Automatic";
                if (Application.Current.Resources.Contains("ToolTipAutomaticUI"))
                    AutomaticHint = Application.Current.Resources["ToolTipAutomaticUI"] as string;

                // The property name is the fixed text Automatic, while caption and hint can come
                // from resources.
                _customAutomaticProp = new ValuePropertyTrigger("Automatic", AutomaticHint, AutomaticCaption, true, true, false, null, null);
                _customAutomaticProp.NameVisible = false;
                _bag.Add(_customAutomaticProp);
            }
            // stabilize / render
            if (_iEED.IsStabilizeActive)
            {
                string StabilizeCaption = "Render";
                if (Application.Current.Resources.Contains("CaptionRender"))
                    StabilizeCaption = Application.Current.Resources["CaptionRender"] as string;

                string StabilizeHint = "Renders media with set parameters and starts playback";
                if (Application.Current.Resources.Contains("ToolTipRender"))
                    StabilizeHint = Application.Current.Resources["ToolTipRender"] as string;

                string StabilizeLabel = "Action";
                if (Application.Current.Resources.Contains("CaptionAction"))
                    StabilizeLabel = Application.Current.Resources["CaptionAction"] as string;

                _customStabilizeProp = new ValuePropertyTrigger(StabilizeLabel, StabilizeHint, StabilizeCaption, true, true, false, null, null);
                _customStabilizeProp.NameVisible = false;
                _bag.Add(_customStabilizeProp);
            }

            // SetValues also evaluates conditions, so hidden and disabled states are already set
            // when the panel first shows.
            SetValues();

            // Subscribed only after SetValues so the initial fill raises no change events.
            _bag.ChangeEvent += new ValuePropertyBase.ChangeEventHandler(OnBagChanged);

            return true;
        }

        public bool UpdateValues(IOperatorProperty iEP)
        {
            // Accepts only a property with the same ID as the one the panel was built for; the bag
            // is not rebuilt, only its values.
            if (_iEP == null || _iEED == null || iEP == null || _iEP.ID != iEP.ID)
                return false;
            // The given property replaces the stored one without a manager refresh, unlike Init.
            _iEP = iEP;
            SetValues();
            return true;
        }
        #endregion

        #region interface UI / Data -> manager


        /// <summary>
        /// Raised for ordinary property changes from the bag, with the changed property as sender.
        /// </summary>
        public event ValuePropertyBase.ChangeEventHandler BagChanged;
        /// <summary>
        /// Handles tool folding and the panel's own triggers first; only changes not coming from
        /// the custom, automatic or render triggers fall through to BagChanged.
        /// </summary>
        private void OnBagChanged(ValuePropertyBase sender, string propertyName)
        {
            // Folding the group that holds the active tool ends the tool.
            if (sender == _activeToolGroup && propertyName == "IsExpanded" && _activeTool != null)
            {
                DeactivateTool(_activeTool);
            }

            // render is lamp property
            if (propertyName == "Value" || propertyName == "SelectedItem")
            {
                // Any value edit re-enables the Render trigger, which is turned off again once it
                // fires.
                if (_iEED.IsStabilizeActive && _customStabilizeProp != null && _customStabilizeProp.Enabled == false)
                {
                    _customStabilizeProp.Enabled = true;
                }
            }

            // automatic
            if (sender == _customAutomaticProp)
            {
                if (QueryAuto != null)
                    QueryAuto(sender, new EventArgs());
            }
            // render
            else if (sender == _customStabilizeProp && propertyName == "Trigger")
            {
                if (QueryStabilize != null)
                    QueryStabilize(sender, new EventArgs());
                if (_customStabilizeProp.Enabled)
                {
                    _customStabilizeProp.Enabled = false;
                }
            }
            // custom ui
            else if (sender == _customEditProp)
            {
                // The description's custom editor type decides whether QueryCustomUI or
                // QueryCustomUIModeless is raised.
                if (_iEED.CustomEditor == CustomEditorType.Modal)
                {
                    if (QueryCustomUI != null)
                        QueryCustomUI(sender, new EventArgs());
                }
                else if (_iEED.CustomEditor == CustomEditorType.Modeless)
                {
                    if (QueryCustomUIModeless != null)
                        QueryCustomUIModeless(sender, new EventArgs());
                }
            }
            // normal value change event
            else
            {
                // Only ordinary property changes are forwarded, and not while SetValues is writing
                // model values.
                if (BagChanged != null && !_bSuppressNotify)
                    BagChanged(sender, propertyName);
            }
        }


        /// <summary>
        /// Unwraps an extended wrapper, then returns the first parameter ID recorded for the
        /// property, or -1 when the property has no recorded mapping.
        /// </summary>
        public int GetParameterIDForValueProperty(ValuePropertyBase BagItem)
        {
            string sID = BagItem.ID;
            if (BagItem is ExtendedParameterValueProperty)
                sID = (BagItem as ExtendedParameterValueProperty).ValueProperty.ID;

            // Returns the first parameter ID of a control, e.g. R for a colour.
            if (_Bag2FX.ContainsKey(sID))
                return _Bag2FX[sID][0];

            return -1;
        }

        /// <summary>
        /// Appends SetValue actions for a locked partner's parameters and copies the master's value
        /// into it; partners of a different property type or without mappings are skipped.
        /// </summary>
        private void GetActionsForLockedValueProperty(ValuePropertyBase master, ValuePropertyBase slave, List<OperatorInterpolationAction> _actions)
        {
            if (slave is ExtendedParameterValueProperty)
            {
                slave = (slave as ExtendedParameterValueProperty).ValueProperty;
            }

            if (master is ExtendedParameterValueProperty)
            {
                master = (master as ExtendedParameterValueProperty).ValueProperty;
            }

            if (master == null || slave == null || master.GetType() != slave.GetType())
                return;

            if (!_Bag2FX.ContainsKey(slave.ID))
                return;

            IList<int> protoParIDs = _Bag2FX[slave.ID];

            for (int i = 0; i < protoParIDs.Count; i++)
            {
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.type = OperatorInterpolationActionType.none;
                // Reuses the key time of the master's actions by index, so it assumes the master
                // produced at least as many actions as the slave has parameters; a slave with more
                // parameter IDs than the master reads past the end of _actions.
                Keyframe oldkey = _actions[i].key;
                // Only the time is taken over, with a null value; the value itself reaches the
                // slave through the text round trip below.
                action.key = new Keyframe(oldkey.key, null, InterpolationTypes.hold, TimeInterpolation.linear);
                action.ParameterID = protoParIDs[i];
                action.type = OperatorInterpolationActionType.SetValue;
                _actions.Add(action);
            }

            // The slave takes the master's value via ValueToText/TextToValue, so both must share a
            // text format; the type check above is the only guard. Notifications are held back so
            // this copy does not start a second edit.
            _bSuppressNotify = true;
            slave.TextToValue(master.ValueToText());
            _bSuppressNotify = false;
        }

        /// <summary>
        /// Leaves actions null for a property without mappings; otherwise returns an array, which
        /// is empty when the value count did not match and no lock added actions.
        /// </summary>
        private void GetActionsForModifiedValueProperty(ValuePropertyBase BagItem, out object actions)
        {
            actions = null;
            if (!_Bag2FX.ContainsKey(BagItem.ID))
                return;
            IList<int> protoParIDs = _Bag2FX[BagItem.ID];

            // current values to be set!
            IList<ParameterValue> protoValues;
            GetIParametersAndValues(BagItem, protoParIDs, out protoValues);

            List<OperatorInterpolationAction> _actions = new List<OperatorInterpolationAction>();

            {
                // All keys of one edit share the position read here.
                MTime posit = CurrentPos;
                // If the queried values don't match the parameter IDs one to one, no keyframe
                // actions are produced at all rather than a partial set.
                if (protoParIDs.Count == protoValues.Count)
                {
                    for (int i = 0; i < protoParIDs.Count; i++)
                    {
                        OperatorInterpolationAction action = new OperatorInterpolationAction();
                        action.type = OperatorInterpolationActionType.none;
                        // Every edit is stored as a step keyframe at the current position, so
                        // changing a value never blends from the previous key.
                        action.key = new Keyframe(new ParameterPoint(protoValues[i], posit), null, InterpolationTypes.hold, TimeInterpolation.linear);
                        action.ParameterID = protoParIDs[i];
                        action.type = OperatorInterpolationActionType.SetValue;
                        _actions.Add(action);
                    }
                }
            }

            // Lock information lives on the wrapper, not on the inner value property, so the
            // lookup moves up before checking locks.
            if (BagItem.Parent is ExtendedParameterValueProperty)
            {
                BagItem = BagItem.Parent;
            }

            // Each locked partner other than the edited property itself gets its actions appended
            // to the same list, after the edited property's own actions.
            if (BagItem.PropertyLocking != null && BagItem.PropertyLocking.IsLocked)
            {
                for (int i = 0; i < BagItem.PropertyLocking.LockedProperties.Length; i++)
                {
                    if (BagItem.PropertyLocking.LockedProperties[i] != BagItem)
                    {
                        GetActionsForLockedValueProperty(BagItem, BagItem.PropertyLocking.LockedProperties[i], _actions);
                    }
                }
            }

            actions = _actions.ToArray();
        }


        /// <summary>
        /// Returns keyframe actions for a value edit, or a parameter action with an array of IDs
        /// for a keyframing or activation toggle; parameters stays null for value edits.
        /// </summary>
        public void GetActionsForModifiedProperty(ValuePropertyBase BagItem, out object actions, out object parameters)
        {
            actions = null; parameters = null;

            // A wrapper's sub-property that is none of the three known ones leaves both outputs
            // null.
            if (BagItem.Parent is ExtendedParameterValueProperty)
            {
                ExtendedParameterValuePropertyBase XBagItem = ExtendedParameterValuePropertyBase.FromSubProperty(BagItem);
                if (XBagItem == null || BagItem == XBagItem.ValueProperty)
                {
                    // Parameter was modified
                    GetActionsForModifiedValueProperty(BagItem, out actions);
                    return;
                }
                else if (BagItem == XBagItem.EnableKeyframesProperty)
                {
                    ArrayList paramIDs = new ArrayList();
                    // IDs are looked up by the inner property's ID, since _Bag2FX holds no entry
                    // under a wrapper's own ID.
                    foreach (int paramID in _Bag2FX[XBagItem.ValueProperty.ID])
                        paramIDs.Add(paramID);
                    // Switching keyframing or visibility produces a parameter action over all the
                    // control's IDs instead of keyframe actions.
                    actions = XBagItem.EnableKeyframesProperty.Value ? OperatorParameterAction.EnableKeyframes : OperatorParameterAction.DisableKeyframes;
                    // ArrayList.ToArray with typeof(int) yields an int[] handed out as object.
                    parameters = paramIDs.ToArray(typeof(int));
                    return;
                }
                else if (BagItem == XBagItem.ActivateParameterProperty)
                {
                    ArrayList paramIDs = new ArrayList();
                    foreach (int paramID in _Bag2FX[XBagItem.ValueProperty.ID])
                        paramIDs.Add(paramID);
                    actions = XBagItem.ActivateParameterProperty.Value ? OperatorParameterAction.Activate : OperatorParameterAction.Deactivate;
                    parameters = paramIDs.ToArray(typeof(int));
                    return;
                }
            }
            else
            {
                // Parameter was modified
                GetActionsForModifiedValueProperty(BagItem, out actions);
            }
        }

        /// <summary>
        /// Builds one value per parameter ID from the property's current value, converted to each
        /// parameter's type; the list stays empty when there is no property or no IDs.
        /// </summary>
        protected void GetIParametersAndValues(ValuePropertyBase BagItem, IList<int> paramIDList, out IList<ParameterValue> valueList)
        {
            valueList = new List<ParameterValue>();

            if (PropertyQueried != null)
            {
                PropertyQueriedArgs e = new PropertyQueriedArgs(BagItem, valueList);
                PropertyQueried(this, e);
                if (e.Handled)
                {
                    valueList = e.ValuesList;
                    return;
                }
            }

            // server present?
            if (_iEP == null || paramIDList == null || paramIDList.Count == 0)
                return;

            // Colour splits into channels, scaled to 0..1 when the hint is img, and uses the first
            // three IDs as R, G and B.
            if (BagItem is ValuePropertyColor)
            {
                double alpha, r, g, b;
                ValuePropertyColor colVP = BagItem as ValuePropertyColor;
                ColorToParameters(colVP.Value, colVP.ColorSpaceHint, out alpha, out r, out g, out b);

                // Color
                IParameter iPar = _iEP.GetParameter(paramIDList[0]);
                valueList.Add(ParmeterValueFromIParameter(iPar, r));

                iPar = _iEP.GetParameter(paramIDList[1]);
                valueList.Add(ParmeterValueFromIParameter(iPar, g));

                iPar = _iEP.GetParameter(paramIDList[2]);
                valueList.Add(ParmeterValueFromIParameter(iPar, b));

                // A fourth ID exists only when DoInitControl appended an alpha ID, so alpha is
                // written only then.
                if (paramIDList.Count == 4)
                {
                    iPar = _iEP.GetParameter(paramIDList[3]);
                    valueList.Add(ParmeterValueFromIParameter(iPar, alpha));
                }
            }
            else if (BagItem is ValuePropertyTextAndFont)
            {
                GetTextAndFontParametersAndValues(BagItem as ValuePropertyTextAndFont, paramIDList, out valueList);
            }
            else
            {
                // Other property types give the same value to every listed parameter, each
                // converted to that parameter's type; for example an int of 3 is sent as 3.0 to a
                // Double parameter and 3 to an Int32 one.
                for (int i = 0; i < paramIDList.Count; i++)
                {
                    int ParamID = paramIDList[i];
                    IParameter iPar = _iEP.GetParameter(ParamID);
                    if (iPar != null)
                    {
                        ParameterValue newVal = null;

                        if (BagItem as ValuePropertyDouble != null)
                            newVal = ParmeterValueFromIParameter(iPar, (BagItem as ValuePropertyDouble).Value);
                        else if (BagItem as ValuePropertyInt != null)
                            newVal = ParmeterValueFromIParameter(iPar, (BagItem as ValuePropertyInt).Value);
                        else if (BagItem as ValuePropertyBool != null)
                            newVal = ParmeterValueFromIParameter(iPar, (BagItem as ValuePropertyBool).Value ? 1 : 0);
                        else if (BagItem as ValuePropertyMappedItemList != null)
                            newVal = ParmeterValueFromIParameter(iPar, (BagItem as ValuePropertyMappedItemList).MappedSelectedItem);
                        else if (BagItem as ValuePropertyString != null)
                            // strings are not mapped (mapping only Int <> Enum)
                            // currently all strings (including multi-line) are passed as one-lined ... no breaks
                          newVal = new TypedParameterValue<String>(ParameterType.String, (BagItem as ValuePropertyString).Value);
                        // Values that cannot be converted are left out, which makes the list
                        // shorter than the ID list, and GetActionsForModifiedValueProperty then
                        // builds no keyframes.
                        if (newVal != null)
                            valueList.Add(newVal);
                    }
                }
            }
        }

        #endregion

        #region manager -> UI / Data
        /// <summary>
        /// Applies a group's condition to its bag, visits its children in build order, then sets
        /// HasActiveChildren and visibility from what the children report.
        /// </summary>
        private void SetGroupValues(IOperatorEditorGroupDescription Group, ref int propcount, ref bool bActiveChildren, ref bool bVisibleChildren)
        {
            if (ExcludeGroup(Group))
                return;

            // total set of props (active or not)
            if (_SubBags.ContainsKey(Group))
            {
                ValuePropertyBag curbag = _SubBags[Group];
                switch (Group.CheckConditions(_iEP, pos, Environment))
                {
                    case ConditionAction.Hide:
                        curbag.Visible = false;
                        break;
                    // An inactive group is also folded up; its Visible flag is left as it was.
                    case ConditionAction.Disable:
                        curbag.Enabled = false;
                        curbag.IsExpanded = false;
                        break;
                    // Any other condition result makes the group shown and enabled again, undoing
                    // earlier hide or disable.
                    default:
                        curbag.Visible = true;
                        curbag.Enabled = true;
                        break;
                }
            }

            // all children props
            foreach (IOperatorEditorElement element in Group.Elements)
            {
                if (element is IOperatorEditorGroupDescription)
                {
                    // Each child gets fresh flags so one child's result can't reach the next
                    // child's call; results are merged with OR.
                    bool tmpA = false, tmpV = false;
                    SetGroupValues(element as IOperatorEditorGroupDescription, ref propcount, ref tmpA, ref tmpV);
                    bActiveChildren |= tmpA;
                    bVisibleChildren |= tmpV;
                }
                else if (element is IOperatorEditorControlDescription)
                {
                    bool tmpA = false, tmpV = false;
                    SetControlValues(element as IOperatorEditorControlDescription, ref propcount, ref tmpA, ref tmpV);
                    bActiveChildren |= tmpA;
                    bVisibleChildren |= tmpV;
                }
            }

            // unfold/fold controls
            if (_SubBags.ContainsKey(Group))
            {
                ValuePropertyBag curbag = _SubBags[Group];
                // Recomputed on every pass, so a group loses its active mark once no child differs
                // from its default.
                curbag.HasActiveChildren = bActiveChildren;
                // A group with no visible child is hidden, even if its own condition said visible.
                if (!bVisibleChildren)
                    curbag.Visible = false;
                curbag.UpdateLocks();
            }
        }

        /// <summary>
        /// Writes the parameter values at pos into the property at index propcount, applies the
        /// control's condition, refreshes the extended wrapper, and advances propcount when the
        /// control had a property.
        /// </summary>
        private void SetControlValues(IOperatorEditorControlDescription control, ref int propcount, ref bool bIsActive, ref bool bVisibleControl)
        {
            // Defaults to visible so a control that returns early (no parameter, or no property
            // left) never makes its parent group hide itself.
            bVisibleControl = true; // just for the optimization pass!

            // data available?
            IParameter iPar = control.ParameterIDs.Count == 0 ? null : _iEP.GetParameter(control.ParameterIDs[0]);
            if (iPar == null)
                return;

            // delegate?
            bool handled = false;
            // Properties are matched to controls purely by position: propcount walks _BagProps in
            // the same element order DoInit used, and only advances for controls that produced a
            // property (non-NONE type, or handled by PropertySetted). If the creation order and
            // this walk ever differ, values land on the wrong controls.
            if (propcount < _BagProps.Count)
            {
                if (PropertySetted != null)
                {
                    PropertySettedArgs e = new PropertySettedArgs(_BagProps[propcount], control, _iEP, pos);
                    PropertySetted(this, e);
                    if (e.Handled)
                        handled = true;
                }

                // change property values for numeric types
                if (!_BagProps[propcount].Changing && !handled)
                {
                    switch (control.Type)
                    {
                        case ControlType.Unknown:
                            break;
                        case ControlType.Numeric:
                            // A DOUBLE control on an integer parameter was created as
                            // ValuePropertyInt in CreateNumericProperty, so the parameter type
                            // picks the cast here.
                            if (iPar.ValueType == ParameterType.Double)
                                (_BagProps[propcount] as ValuePropertyDouble).Value = IParamererToDouble(iPar, pos);
                            else
                                (_BagProps[propcount] as ValuePropertyInt).Value = (int)IParamererToDouble(iPar, pos);
                            break;

                        case ControlType.Boolean:
                            (_BagProps[propcount] as ValuePropertyBool).Value = (IParamererToDouble(iPar, pos) == 0) ? false : true;
                            break;

                        case ControlType.EnumList:
                        case ControlType.EnumDropDown:
                            // 2.0: the enumeration control for int parameters can be mapped!
                            (_BagProps[propcount] as ValuePropertyMappedItemList).MappedSelectedItem = (int)IParamererToDouble(iPar, pos);
                            break;
                        case ControlType.String:
                            // Only String parameters fill the text; a plain string property takes
                            // just the text, while a text-and-font one takes text and every
                            // enabled font slot.
                            if (iPar.ValueType == ParameterType.String)
                            {



                                if (_BagProps[propcount] as ValuePropertyString != null)
                                    (_BagProps[propcount] as ValuePropertyString).Value = (iPar.InterpolatedValue(pos) as TypedParameterValue<string>).Value;
                                else if (_BagProps[propcount] as ValuePropertyTextAndFont != null)
                                    SetTextAndFont(_BagProps[propcount] as ValuePropertyTextAndFont, pos);
                            }
                            break;
                        case ControlType.Color:
                            // may not contain the alpha
                            if (control.ParameterIDs.Count == 3)
                            {
                                // get values
                                double red, green, blue;
                                red = IParamererToDouble(_iEP.GetParameter(control.ParameterIDs[0]), pos);
                                green = IParamererToDouble(_iEP.GetParameter(control.ParameterIDs[1]), pos);
                                blue = IParamererToDouble(_iEP.GetParameter(control.ParameterIDs[2]), pos);
                                double alpha = 255;
                                // GetAlphaID's default is replaced by the actual alpha at pos when
                                // the parameter exists, and ParamsToColor forces 255 when there is
                                // none.
                                int AlphaID = GetAlphaID(control, ref alpha);
                                bool HasAlpha = (AlphaID != -1);
                                if (HasAlpha)
                                    alpha = IParamererToDouble(_iEP.GetParameter(AlphaID), pos);

                                // convert to color
                                Color col = ParamsToColor((_BagProps[propcount] as ValuePropertyColor).ColorSpaceHint, HasAlpha, alpha, red, green, blue);

                                // safe it
                                (_BagProps[propcount] as ValuePropertyColor).Value = col;

                            }
                            break;
                        // Other control types leave without a condition check and without
                        // advancing the index, matching DoInitControl, which adds nothing for
                        // them.
                        default:
                            return;
                    }
                }

                // update conditions (deactivate/hide controls or complete groups?)
                ConditionAction Action;
                // Unknown controls only get conditions applied when a PropertySetted handler dealt
                // with them.
                if (handled || control.Type != ControlType.Unknown)
                {
                    // Conditions are checked every time the position changes, so a control can
                    // show or hide as the timeline moves.
                    Action = control.CheckConditions(_iEP, pos, Environment);
                    switch (Action)
                    {
                        case ConditionAction.Hide:
                            {
                                _BagProps[propcount].Visible = false;
                                bVisibleControl = false;
                                break;
                            }
                        case ConditionAction.Disable:
                            {
                                // Disabling leaves Visible as it was; only the default case
                                // restores both flags.
                                _BagProps[propcount].Enabled = false;
                                bVisibleControl = true;
                                break;
                            }
                        default:
                            {
                                _BagProps[propcount].Visible = true;
                                _BagProps[propcount].Enabled = true;
                                bVisibleControl = true;
                                break;
                            }
                    }
                }


                if (control.Type != ControlType.Unknown)
                {
                    // use information that is contained within the parameter itself
                    ExtendedParameterValueProperty XBag = ExtendedParameterValuePropertyBase.FromSubProperty(_BagProps[propcount]) as ExtendedParameterValueProperty;
                    if (XBag != null)
                    {
                        // Keyframes are only refreshed when the wrapper already holds a list.
                        if (XBag.Keyframes != null)
                            XBag.Keyframes = iPar.Keyframes;
                        if (XBag.EnableKeyframesProperty != null)
                            XBag.EnableKeyframesProperty.Value = iPar.KeyframesEnabled;
                        if (XBag.ActivateParameterProperty != null)
                        {
                            // A group counts as having active children only if some activated
                            // parameter differs from its default.
                            bIsActive |= (iPar.IsActivated && _BagProps[propcount].IsDefault == false);
                            XBag.ActivateParameterProperty.Value = iPar.IsActivated;
                            // For example an activated parameter still at its default hides the
                            // switch, while a deactivated one always shows it.
                            if (iPar.CanDeactivate)
                                XBag.ActivateParameterProperty.Visible = (!XBag.ActivateParameterProperty.Value) || _BagProps[propcount].IsDefault == false;
                        }

                    }
                }

                // increase parameter iteration counter within group
                if (handled || control.Type != ControlType.Unknown)
                    propcount++;
            }
        }

        /// <summary>
        /// Returns false before a successful Init and true for an empty description without
        /// touching the bag.
        /// </summary>
        private bool SetValues()
        {
            if (_iEP == null || _iEED == null)
                return false;
            if (_iEED.IsEmpty)
                return true;

            // first check conditions for groups enabled/disabled and set values for parameter accordingly
            _bSuppressNotify = true;

            int iPropCountAll = 0;
            IList<IOperatorEditorElement> Elements = _iEED.Elements;
            // Top-level tool lists are skipped here, as in SetGroupValues.
            foreach (IOperatorEditorElement element in Elements)
            {
                if (element is IOperatorEditorGroupDescription)
                {
                    bool tmpA = false;
                    bool tmpV = false;
                    // Top-level results are discarded; only enclosing groups use them.
                    SetGroupValues(element as IOperatorEditorGroupDescription, ref iPropCountAll, ref tmpA, ref tmpV);
                }
                else if (element is IOperatorEditorControlDescription)
                {
                    bool tmpA = false, tmpV = false;
                    SetControlValues(element as IOperatorEditorControlDescription, ref iPropCountAll, ref tmpA, ref tmpV);
                }
            }

            // Not restored if an exception escapes the walk, which would leave BagChanged silenced
            // until the next successful SetValues.
            _bSuppressNotify = false;
            return true;
        }
        #endregion

        #region helper

        /// <summary>
        /// Narrows dmin and dmax with the SoftMin and SoftMax attributes when they parse with the
        /// invariant culture.
        /// </summary>
        private static void GetSoftBounds(IOperatorEditorControlDescription control, ref double dmin, ref double dmax)
        {
            try
            {
                string s = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_DoubleControl_SoftMin);
                // GetAttribute presumably returns an empty string when missing; a null would throw
                // and be swallowed by the catch, leaving the hard bounds.
                if (s.Length > 0)
                {
                    double value = dmin;
                    if (double.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    {
                        // Soft bounds can only narrow the range from the parameter's hard limits,
                        // never widen it; e.g. hard 0..100 with soft min -10 and max 50 gives
                        // 0..50.
                        if (value > dmin)
                            dmin = value;
                    }
                }

                s = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_DoubleControl_SoftMax);
                if (s.Length > 0)
                {
                    double value = dmax;
                    if (double.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    {
                        if (value < dmax)
                            dmax = value;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A Granularity attribute overrides the parameter's granularity; for example "0.5" gives
        /// steps of 0.5, and text that does not parse keeps the parameter's value.
        /// </summary>
        private static double GetControlGranularity(IOperatorEditorControlDescription control, double dParamGranularity)
        {
            if (control == null)
                return dParamGranularity;
            string sGranularity = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_DoubleControl_Granularity);
            if (String.IsNullOrEmpty(sGranularity))
                return dParamGranularity;
            double dGranularity;
            if (!double.TryParse(sGranularity, NumberStyles.Number, CultureInfo.InvariantCulture, out dGranularity))
                return dParamGranularity;

            return dGranularity;
        }

        /// <summary>
        /// Picks a converter from the Mapping attribute, compared case-insensitively; unknown
        /// names, missing params or converters that report themselves invalid leave the property
        /// unchanged.
        /// </summary>
        private static void AddDoubleValueConverters(ValuePropertyDouble res, IOperatorEditorControlDescription control)
        {
            if (res == null || control == null)
                return;
            string sMapping = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_DoubleControl_Mapping);
            string sMapParams = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_DoubleControl_MapParam);
            if (String.IsNullOrEmpty(sMapping))
                return;

            if (sMapping.ToLower() == "linear")
            {
                if (String.IsNullOrEmpty(sMapParams))
                    return;
                // Only the first two entries are read, as MapMin and MapMax; any further entries
                // are ignored.
                string[] parts = sMapParams.Split(';');
                if (parts.Length < 2)
                    return;

                double realMin = 0, realMax = 0;
                if (!Double.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out realMin) ||
                    !Double.TryParse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out realMax))
                    return;

                LinearValueConverterParam param = new LinearValueConverterParam();
                param.MapMin = realMin;
                param.MapMax = realMax;
                // Maps the control's real range onto the displayed MapMin..MapMax; it uses
                // MinRange/MaxRange, which already include any soft bounds.
                param.RealMin = res.MinRange;
                param.RealMax = res.MaxRange;

                if (param.Valid())
                    res.ControlConverterParam = param;

                return;
            }
            if (sMapping.ToLower() == "logarithmic")
            {
                if (String.IsNullOrEmpty(sMapParams))
                    return;
                string[] parts = sMapParams.Split(';');
                if (parts.Length < 1)
                    return;

                // Only the first entry is read, as the center.
                double center = 0;
                if (!Double.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out center))
                    return;

                LogarithmicValueConverterParam param = new LogarithmicValueConverterParam();
                param.Center = center;
                if (param.Valid())
                    res.ControlConverterParam = param;

                return;
            }
            if (sMapping.ToLower() == "volume")
            {
                // Volume needs no params and sets both a control converter and a dB text
                // converter.
                VolumeValueConverterParam param = new VolumeValueConverterParam();
                if (param.Valid())
                {
                    res.ControlConverterParam = param;
                    res.TextConverterParam = new dBValueConverterParam();
                }
                return;
            }
            if (sMapping.ToLower() == "bitrate")
            {
                // Bitrate changes only the text shown, not the control mapping.
                BitrateValueConverterParam param = new BitrateValueConverterParam();
                if (param.Valid())
                {
                    res.TextConverterParam = param;
                }
                return;
            }
            if (sMapping.ToLower() == "milli")
            {
                MilliValueConverterParam param = new MilliValueConverterParam();
                if (param.Valid())
                {
                    res.TextConverterParam = param;
                    // The text shows thousandths, so the step is scaled by 1000 to match; e.g.
                    // granularity 0.001 becomes 1.
                    double g = res.Granularity;
                    g *= 1000;
                    res.Granularity = g;
                }
                return;
            }
        }

        /// <summary>
        /// Int properties accept only the bitrate mapping; any other mapping name is ignored.
        /// </summary>
        private static void AddIntValueConverters(ValuePropertyInt res, IOperatorEditorControlDescription control)
        {
            if (res == null || control == null)
                return;
            string sMapping = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_DoubleControl_Mapping);
            string sMapParams = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_DoubleControl_MapParam);
            if (String.IsNullOrEmpty(sMapping))
                return;

            if (sMapping.ToLower() == "bitrate")
            {
                BitrateValueConverterParam param = new BitrateValueConverterParam();
                if (param.Valid())
                {
                    res.TextConverterParam = param;
                }
                return;
            }
        }

        /// <summary>
        /// Returns 0 for a missing parameter; bools read as 1 or 0.
        /// </summary>
        private static double IParamererToDouble(IParameter par, MTime Position)
        {
            if (par == null)
                return 0;

            ParameterValue value = par.InterpolatedValue(Position);
            // Non-numeric values, such as strings, read as 0.
            if (value as TypedParameterValue<Double> != null)
                return (value as TypedParameterValue<Double>).Value;
            else if (value as TypedParameterValue<int> != null)
                return (value as TypedParameterValue<int>).Value;
            else if (value as TypedParameterValue<bool> != null)
                return (value as TypedParameterValue<bool>).Value ? 1 : 0;

            return 0;
        }

        /// <summary>
        /// The parameter's type, not the value, chooses the result: for example 2.7 becomes 2 for
        /// Int32 and Enumeration and true for Boolean, while String and other types give null.
        /// </summary>
        private ParameterValue ParmeterValueFromIParameter(IParameter par, double val)
        {
            if (par == null)
                return null;
            else if (par.ValueType == ParameterType.Double)
                return new TypedParameterValue<Double>(ParameterType.Double, val);
            else if (par.ValueType == ParameterType.Int32)
                return new TypedParameterValue<int>(ParameterType.Int32, (int)val);
            else if (par.ValueType == ParameterType.Boolean)
                return new TypedParameterValue<bool>(ParameterType.Boolean, (val == 0) ? false : true);
            else if (par.ValueType == ParameterType.Enumeration)
                return new TypedParameterValue<int>(ParameterType.Enumeration, (int)val);

            return null;
        }

        /// <summary>
        /// Finds a sub-bag by ID in the root bag and a double property by ID inside it, returning 0
        /// when either is missing.
        /// </summary>
        private double GetEffectPropertyDoubleValue(string sGroupId, string sPropertyID)
        {
            double dValue = 0;
            ValuePropertyBase grBase = _bag.GetProperty<ValuePropertyBag>(sGroupId); // event group bag
            if (grBase != null)
            {
                ValuePropertyBase ctrlBase = (grBase as ValuePropertyBag).GetProperty<ValuePropertyDouble>(sPropertyID);
                if (ctrlBase != null)
                    dValue = (ctrlBase as ValuePropertyDouble).Value;
            }
            return dValue;
        }


        /// <summary>
        /// Counterpart that writes the value, doing nothing when the group or property is not
        /// found.
        /// </summary>
        private void SetEffectPropertyDoubleValue(string sGroupId, string sPropertyID, double dValue)
        {
            ValuePropertyBase grBase = _bag.GetProperty<ValuePropertyBag>(sGroupId); // event group bag
            if (grBase != null)
            {
                ValuePropertyBase ctrlBase = (grBase as ValuePropertyBag).GetProperty<ValuePropertyDouble>(sPropertyID);
                if (ctrlBase != null)
                    (ctrlBase as ValuePropertyDouble).Value = dValue;
            }
        }

        #region bag -> data members

        /// <summary>
        /// Only double and int properties convert; every other type gives null.
        /// </summary>
        public static ParameterValue NumericValuePropertyToParameterValue(ValuePropertyBase valueprop)
        {
            if (valueprop is ValuePropertyDouble)
                return new TypedParameterValue<Double>(ParameterType.Double, (valueprop as ValuePropertyDouble).Value);
            if (valueprop is ValuePropertyInt)
                return new TypedParameterValue<int>(ParameterType.Int32, (valueprop as ValuePropertyInt).Value);
            return null;
        }
        #endregion


        /// <summary>
        /// Returns the parameter ID named by the AlphaID attribute and fills AlphaValue with that
        /// parameter's default, or returns -1 when the attribute does not parse or the parameter
        /// has no numeric info.
        /// </summary>
        private int GetAlphaID(IOperatorEditorControlDescription control, ref double AlphaValue)
        {
            int AlphaID = -1;

            // check if we have an alpha control (implicit) - in terms of parameter IDs appended, that is!
            string sAlphaID = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_ColorControl_AlphaID);
            if (!String.IsNullOrEmpty(sAlphaID))
            {
                try
                {
                    // On failure alpha is reported as absent; the passed alpha value stays
                    // unchanged if the ID doesn't parse.
                    if (int.TryParse(sAlphaID, NumberStyles.Number, CultureInfo.InvariantCulture, out AlphaID))
                    {
                        double dMin, dMax, dGranularity;
                        if (!_iEP.GetNumericParameterInfo(AlphaID, out dMin, out dMax, out AlphaValue, out dGranularity))
                            AlphaID = -1;
                    }
                    else
                        AlphaID = -1;
                }
                catch (Exception)
                {
                    //alphaID is not null or string.empty but failed to convert......
                }
            }
            return AlphaID;
        }

        /// <summary>
        /// For example 300 becomes 255 and -4 becomes 0.
        /// </summary>
        private int ClampToByte(int n)
        {
            return Math.Min(255, Math.Max(0, n));
        }

        /// <summary>
        /// With the img hint channels are 0..1 and scaled up, so 0.5 becomes 127 after truncation;
        /// otherwise they are taken as 0..255, and out-of-range values are clamped.
        /// </summary>
        private Color ParamsToColor(string colorspace, bool bHasAlpha, double alpha, double r, double g, double b)
        {
            // convert 0..1 color range to 0..255
            if (!String.IsNullOrEmpty(colorspace) && colorspace.ToLower() == "img")
            {
                alpha = alpha * 255.0;
                r = r * 255.0;
                g = g * 255.0;
                b = b * 255.0;
            }
            // Without an alpha parameter the colour is always opaque, whatever value was passed
            // in.
            if (!bHasAlpha)
                alpha = 255;

            return Color.FromArgb(
                        ClampToByte((int)alpha),
                        ClampToByte((int)r),
                        ClampToByte((int)g),
                        ClampToByte((int)b));
        }

        /// <summary>
        /// The reverse of ParamsToColor; the round trip is not exact, since 0.5 becomes 127 and
        /// comes back as about 0.498.
        /// </summary>
        private void ColorToParameters(Color col, string ColorSpaceHint, out double alpha, out double r, out double g, out double b)
        {
            alpha = col.A;
            r = col.R;
            g = col.G;
            b = col.B;

            // some code for conform color space
            if (!String.IsNullOrEmpty(ColorSpaceHint) && ColorSpaceHint.ToLower() == "img")
            {
                alpha = alpha / 255;
                r = r / 255;
                g = g / 255;
                b = b / 255;
            }
        }

        /// <summary>
        /// reads applies int values for enumerations for int-based controls for example.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        private int[] GetEnumValues(IOperatorEditorControlDescription control)
        {
            if (control == null)
                return null;

            string sEnumValues = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_EnumControl_EnumValues);
            if (String.IsNullOrEmpty(sEnumValues))
                return null;
            string[] parts = sEnumValues.Split(';');
            List<int> valueslist = new List<int>();
            foreach (string s in parts)
            {
                try
                {
                    // Entries that don't parse are dropped, which shifts the mapping against the
                    // item strings.
                    valueslist.Add(XmlConvert.ToInt32(s));
                }
                catch (Exception) { }
            }
            // A list where nothing parses gives null, the same as a missing attribute.
            if (valueslist.Count > 0)
                return valueslist.ToArray();
            else
                return null;
        }

        /// <summary>
        /// Reads six font slot IDs in fixed order (family, size, underline, italics, alignment,
        /// bold), where -1 turns a slot off, then optional colour and alpha IDs; fails if a slot ID
        /// does not parse, fewer than six are given, or all six are -1. For example
        /// "5;-1;-1;-1;-1;7" gives the mask Family and Bold with IDs 5 and 7.
        /// </summary>
        private bool InitValuePropertyTextAndFontValue(string FontIDs, IOperatorEditorControlDescription control, out List<int> IDs, out BraverenFontAttributeEditMask mask, out string colorspacehint)
        {
            IDs = new List<int>();
            mask = 0;
            colorspacehint = "";

            string[] ids = FontIDs.Split(';');
            if (ids.Length == 0) return false;

            foreach (string id in ids)
            {
                int IDInt = 0;
                if (!int.TryParse(id, NumberStyles.Number, CultureInfo.InvariantCulture, out IDInt))
                    return false;
                IDs.Add(IDInt);
            }
            // this is the 1.0 default
            if (IDs.Count < 6) return false;

            // create mask
            if (IDs[0] != -1)
                mask |= BraverenFontAttributeEditMask.Family;
            if (IDs[1] != -1)
                mask |= BraverenFontAttributeEditMask.Size;
            if (IDs[2] != -1)
                mask |= BraverenFontAttributeEditMask.Underline;
            if (IDs[3] != -1)
                mask |= BraverenFontAttributeEditMask.Italics;
            if (IDs[4] != -1)
                mask |= BraverenFontAttributeEditMask.Alignment;
            if (IDs[5] != -1)
                mask |= BraverenFontAttributeEditMask.Bold;

            // something valid?
            if (mask == 0)
                return false;

            // bypass -1 values
            for (int i = IDs.Count - 1; i >= 0; i--)
                if (IDs[i] == -1)
                    IDs.RemoveAt(i);  // the order of -1/valid must be exactly as set in the plug-in

            // check for color
            string ColorIDS = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_StringControl_ColorIDs);
            // Colour IDs are appended after the remaining font IDs, so they sit at the end of the
            // list where the readers expect them.
            if (!String.IsNullOrEmpty(ColorIDS))
            {
                ids = ColorIDS.Split(';');
                if (ids.Length == 3)
                {
                    List<int> Colors = new List<int>();
                    for (int i = 0; i < 3; i++)
                    {
                        int o;
                        if (int.TryParse(ids[i], out o))
                            Colors.Add(o);
                    }
                    // Colour is enabled only when all three IDs parse; a partial list silently
                    // drops colour editing.
                    if (Colors.Count == 3)
                    {
                        mask |= BraverenFontAttributeEditMask.Color;
                        IDs.AddRange(Colors);
                        double a = 0;
                        int AlphaID = GetAlphaID(control, ref a);
                        if (AlphaID != -1)
                        {
                            mask |= BraverenFontAttributeEditMask.Alpha;
                            IDs.Add(AlphaID);
                        }
                        // The colour space hint is returned only when colour editing is on;
                        // otherwise it stays empty.
                        colorspacehint = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_ColorControl_ColorSpace);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Produces values in the same order as the ID list: text first, then one value per enabled
        /// font slot, then R, G, B and optional alpha, with count tracking the position in
        /// paramIDList.
        /// </summary>
        private void GetTextAndFontParametersAndValues(ValuePropertyTextAndFont BagItem, IList<int> paramIDList, out IList<ParameterValue> valueList)
        {
            valueList = new List<ParameterValue>();

            // params
            ParameterValue val = new TypedParameterValue<String>(ParameterType.String, BagItem.Value.Text.Value);
            valueList.Add(val);
            int count = 1;

            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Family) != 0)
            {
                string tmpFamilyName = BagItem.Value.FamilyName;
                if (tmpFamilyName == null)
                    tmpFamilyName = "";
                // The family name is sent as a string without checking the parameter type, unlike
                // the numeric slots.
                val = new TypedParameterValue<String>(ParameterType.String, tmpFamilyName);
                valueList.Add(val);
                count++;
            }

            // For example with Family and Size enabled, the size value is built for
            // paramIDList[2].
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Size) != 0)
            {
                IParameter iPar = _iEP.GetParameter(paramIDList[count]);
                val = ParmeterValueFromIParameter(iPar, BagItem.Value.Size);
                valueList.Add(val);
                count++;
            }

            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Underline) != 0)
            {
                IParameter iPar = _iEP.GetParameter(paramIDList[count]);
                val = ParmeterValueFromIParameter(iPar, BagItem.Value.Underline ? 1 : 0);
                valueList.Add(val);
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Italics) != 0)
            {
                IParameter iPar = _iEP.GetParameter(paramIDList[count]);
                val = ParmeterValueFromIParameter(iPar, BagItem.Value.Italic ? 1 : 0);
                valueList.Add(val);
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Alignment) != 0)
            {
                IParameter iPar = _iEP.GetParameter(paramIDList[count]);
                val = ParmeterValueFromIParameter(iPar, (int)BagItem.Value.Alignment);
                valueList.Add(val);
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Bold) != 0)
            {
                IParameter iPar = _iEP.GetParameter(paramIDList[count]);
                val = ParmeterValueFromIParameter(iPar, BagItem.Value.Bold ? 1 : 0);
                valueList.Add(val);
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Color) != 0)
            {
                double alpha, r, g, b;
                ColorToParameters(BagItem.Value.Color, BagItem.Value.ColorSpaceHint, out alpha, out r, out g, out b);

                // Color
                IParameter iPar = _iEP.GetParameter(paramIDList[count]);
                valueList.Add(ParmeterValueFromIParameter(iPar, r));
                count++;

                iPar = _iEP.GetParameter(paramIDList[count]);
                valueList.Add(ParmeterValueFromIParameter(iPar, g));
                count++;

                iPar = _iEP.GetParameter(paramIDList[count]);
                valueList.Add(ParmeterValueFromIParameter(iPar, b));
                count++;

                if ((BagItem.EditMask & BraverenFontAttributeEditMask.Alpha) != 0)
                {
                    iPar = _iEP.GetParameter(paramIDList[count]);
                    valueList.Add(ParmeterValueFromIParameter(iPar, alpha));
                    count++;
                }
            }
        }

        /// <summary>
        /// Reads the same layout back from the parameters at pos; a font slot whose parameter is
        /// missing keeps its old value, but the index still moves on.
        /// </summary>
        private void SetTextAndFont(ValuePropertyTextAndFont BagItem, MTime pos)
        {
            if (BagItem == null)
                return;
            // for now, just use the parent parameters ... forget about the control items!
            IList<int> paramIDList = _Bag2FX[BagItem.ID];
            if (paramIDList == null || paramIDList.Count == 0)
                return;

            IParameter iPar = _iEP.GetParameter(paramIDList[0]);
            if (iPar != null && iPar.ValueType == ParameterType.String)
                BagItem.Value.Text.Value = (iPar.InterpolatedValue(pos) as TypedParameterValue<string>).Value;

            int count = 1;

            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Family) != 0)
            {
                iPar = _iEP.GetParameter(paramIDList[count]);
                if (iPar != null && iPar.ValueType == ParameterType.String)
                    BagItem.Value.FamilyName = (iPar.InterpolatedValue(pos) as TypedParameterValue<string>).Value;
                count++;
            }

            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Size) != 0)
            {
                iPar = _iEP.GetParameter(paramIDList[count]);
                if (iPar != null)
                   BagItem.Value.Size = (uint)IParamererToDouble(iPar, pos);
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Underline) != 0)
            {
                iPar = _iEP.GetParameter(paramIDList[count]);
                if (iPar != null)
                    BagItem.Value.Underline = (IParamererToDouble(iPar, pos) == 0) ? false : true;
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Italics) != 0)
            {
                iPar = _iEP.GetParameter(paramIDList[count]);
                if (iPar != null)
                    BagItem.Value.Italic = (IParamererToDouble(iPar, pos) == 0) ? false : true;
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Alignment) != 0)
            {
                iPar = _iEP.GetParameter(paramIDList[count]);
                if (iPar != null)
                    BagItem.Value.Alignment = (BraverenFontAttributeTextAlignment)IParamererToDouble(iPar, pos);
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Bold) != 0)
            {
                iPar = _iEP.GetParameter(paramIDList[count]);
                if (iPar != null)
                    BagItem.Value.Bold = (IParamererToDouble(iPar, pos) == 0) ? false : true;
                count++;
            }
            if ((BagItem.EditMask & BraverenFontAttributeEditMask.Color) != 0)
            {
                // Color
                iPar = _iEP.GetParameter(paramIDList[count]);
                double r = IParamererToDouble(iPar, pos);
                count++;
                iPar = _iEP.GetParameter(paramIDList[count]);
                double g = IParamererToDouble(iPar, pos);
                count++;
                iPar = _iEP.GetParameter(paramIDList[count]);
                double b = IParamererToDouble(iPar, pos);
                count++;
                double alpha = 255;
                bool HasAlpha = (BagItem.EditMask & BraverenFontAttributeEditMask.Alpha) != 0;
                if ((BagItem.EditMask & BraverenFontAttributeEditMask.Alpha) != 0)
                {
                    iPar = _iEP.GetParameter(paramIDList[count]);
                    alpha = IParamererToDouble(iPar, pos);
                    count++;
                }
                BagItem.Value.Color = ParamsToColor(BagItem.Value.ColorSpaceHint, HasAlpha, alpha, r, g, b);
            }
        }

        #endregion

        /// <summary>
        /// Raised by OnBagChanged when the custom trigger fires and the description asks for a
        /// modal custom editor.
        /// </summary>
        public event EventHandler QueryCustomUI;
        public event EventHandler QueryAuto;
        public event EventHandler QueryStabilize;
        public event EventHandler QueryCustomUIModeless;
        /// <summary>
        /// Raised by ActivateTool and DeactivateTool with the tool trigger as sender and a
        /// GenericEventArgs&lt;bool&gt; that is true on activation.
        /// </summary>
        public event EventHandler QueryActivateTool;
    }
}
