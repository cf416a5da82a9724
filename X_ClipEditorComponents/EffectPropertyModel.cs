using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using System.Collections.ObjectModel;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class EffectPropertyModel : Model, IEffectPropertyModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EffectPropertyModel"/> class.
        /// </summary>
        public EffectPropertyModel()
            : base()
        {
            _EffectPropertyBag = new OperatorPropertyBag();
            _EffectPropertyBag.BagChanged += new ValuePropertyBase.ChangeEventHandler(BagChanged);
            _EffectPropertyBag.DefaultPropertyCreated += OnDefaultPropertyCreated;
            _EffectPropertyBag.PropertyQueried += OnPropertyQueried;
            _EffectPropertyBag.PropertySetted += OnPropertySetted;
        }

        #region IModel Members

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get { return "Effect Editor Model"; }
        }

        /// <summary>
        /// Performs operations for and before shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            base.Shutdown();
            return true;
        }

        /// <summary>
        /// Initializes the specified model information.
        /// </summary>
        /// <param name="info">The info.</param>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
        }

        #endregion

        #region properties

        public MTime CurrentPos
        {
            get
            {
                return _EffectPropertyBag.CurrentPos;
            }
            set
            {
                _EffectPropertyBag.CurrentPos = value;
                ResDebug.wPrintf(20u, 20u, "EffectPropertyModel.CurrentPos.Set: " + value.ToString() + "\n");
            }
        }


        private List<int> _filter_presets = null;
        private List<ExtendedPresetListEntry> _extendedPresetList;
        private bool _IgnorePresetChanges = false;
        protected string _Defaultpresetname;

        /// <summary>
        /// Gets the real presets.
        /// </summary>
        /// <value>The real presets.</value>
        public IList<IOperatorPreset> GetRealPresets()
        {
            if (_EffectPropertyBag == null)
            {
                return null;
            }
            return _EffectPropertyBag.Presets;
        }

        /// <summary>
        /// used to show a filter list of property presets 
        /// </summary>
        /// <param name="filter_presets_ids"></param>
        public void SetRealPresetsFilter(List<int> filter_presets_ids)
        {
            _filter_presets = filter_presets_ids;
            // The list is rebuilt with preset changes ignored, so a binding that pushes a
            // selection back while the list is replaced cannot raise EffectPresetChanged; the
            // current preset is then worked out again from the parameters.
            _IgnorePresetChanges = true;
            CreateExtendedPresetList();
            _IgnorePresetChanges = false;
            IEffectManager EM = PublicInterface.Get<IEffectManager>();
            if (__iEP != null && EM != null)
            {
                RefreshPresetNameFromParameters(__iEP, EM);
            }
        }

             /// <summary>
        /// Gets the extended presets.
        /// </summary>
        /// <value>The real presets.</value>
        public IList<ExtendedPresetListEntry> Presets
        {
            get
            {
                return _extendedPresetList;
            }
        }

        /// <summary>
        /// prepare the extended preset list incl Default and NoPreset items
        /// </summary>
        private void CreateExtendedPresetList()
        {
            if (this._EffectPropertyBag == null)
            {
                _extendedPresetList = null;
            }
            else
            {
                _extendedPresetList = new List<ExtendedPresetListEntry>();
                ConditionEnvironment cenv = new ConditionEnvironment();

                if (this._Defaultpresetname != null)
                {
                    // bei zwanghaft gesetztem defaultpreset ist NoPreset einzufuegen
                    _extendedPresetList.Add(new ExtendedPresetListEntry(StringTranslator.GetString("Effect_NoPreset"), "", null));
                }
                else
                {
                    // bei keinem zwanghaft gesetztem defaultpreset ist Default einzufuegen
                    _extendedPresetList.Add(new ExtendedPresetListEntry(StringTranslator.GetString("Effect_Default"), "", null));
                }

                IList<IOperatorPreset> presets = _EffectPropertyBag.Presets;

                if (presets != null)
                {
                    foreach (IOperatorPreset per_pr in presets)
                    {
                        // Conditions are evaluated at time zero with a fresh, empty environment,
                        // not the bag's Environment, so presets are hidden or shown only according
                        // to that default context.
                        if (per_pr.CheckConditions(null, MTime.Zero, cenv) != ConditionAction.None)
                        {
                            // don't show presets that are not allowed
                            continue;
                        }

                        // check whether is si member of fileter item list
                        if (_filter_presets != null && !_filter_presets.Contains(per_pr.PresetID))
                            continue;

                        // A preset whose name equals the forced default name is relabelled as
                        // "Default" instead of showing its own name; when no default name is
                        // forced, this comparison is against null, so every preset with a name is
                        // added as a regular entry.
                        if (per_pr.PresetName != _Defaultpresetname)
                        {
                            _extendedPresetList.Add(new ExtendedPresetListEntry(per_pr.PresetName, per_pr.Group, per_pr));
                        }
                        else
                        {
                            // --> "Default" belongs between "NoPreset" and the first custom preset
                            _extendedPresetList.Insert(1, new ExtendedPresetListEntry(StringTranslator.GetString("Effect_Default"), per_pr.Group, per_pr));
                        }
                    }
                }
            }

            // enable grouping for our extended preset list
            System.Windows.Data.CollectionView PresentationList = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(this._extendedPresetList);
            if (PresentationList != null && PresentationList.CanGroup == true)
            {
                var groupDescription = new PropertyGroupDescription("PresetGroupName");

                PresentationList.GroupDescriptions.Add(groupDescription);
            }
            OnPropertyChanged("Presets");
        }

        /// <summary>
        /// ResetCurrentPreset
        /// </summary>
        protected void ResetCurrentPreset()
        {
            _CurrentPreset = null;
            this.OnEffectPresetChanged(null);
            OnPropertyChanged("CurrentPreset");
        }


        private ExtendedPresetListEntry _CurrentPreset = null;
        /// <summary>
        /// Gets the current preset.
        /// </summary>
        public ExtendedPresetListEntry CurrentPreset
        {
            get
            {
                return _CurrentPreset;
            }
            set
            {
                // While the preset list is being rebuilt, selections are dropped without being
                // stored; a null value or the already current entry is also ignored, so this
                // setter can never clear the selection (ResetCurrentPreset does that).
                if (_IgnorePresetChanges == false)
                {
                    if (value != null && _CurrentPreset != value)
                    {
                        // Listeners are told the new preset name before _CurrentPreset is updated,
                        // so a handler reading CurrentPreset still sees the previous entry.
                        this.OnEffectPresetChanged(value.PresetName);
                        _CurrentPreset = value;
                        OnPropertyChanged("CurrentPreset");
                    }
                }
            }
        }

        private bool _pixieLocked = false;
        protected OperatorPropertyBag _EffectPropertyBag;
        protected IOperatorProperty __iEP;
        private OperatorId _ID;

        /// <summary>
        /// Gets or sets the IgnoreParameterIDs list
        /// </summary>
        /// <value>The parameter IDs ignored when matching presets.</value>
        public int[] IgnoreParameterIDs
        {
            get; set;
        }

        /// <summary>
        /// Gets the bag.
        /// </summary>
        /// <value>The bag.</value>
        public ValuePropertyBag TheBag
        {
            get
            {
                return _EffectPropertyBag.TheBag;
            }
        }

        /// <summary>
        /// Gets the environment.
        /// </summary>
        /// <value>The environment.</value>
        public IConditionEnvironment Environment
        {
            get
            {
                return _EffectPropertyBag.Environment;
            }
            set
            {
                _EffectPropertyBag.Environment = value;
            }
        }
        #endregion

        /// <summary>
        /// Initialize this instance
        /// </summary>
        /// <param name="iEP">OperatorProperty</param>
        /// <param name="EditorDescriptionID">The editor description ID.</param>
        /// <param name="ExtendedParameters">Show Extended Parameters</param>
        /// <param name="EnableKeyframing">Enables keyframing.</param>
        public bool Init(IOperatorProperty iEP, int EditorDescriptionID, bool ExtendedParameters, bool EnableKeyframing)
        {
            // Each Init starts unfiltered, so a filter set before this call is dropped and
            // SetRealPresetsFilter has to be called again after Init to take effect.
            _filter_presets = null; // override externally set filter preset list

            IEffectManager EM = PublicInterface.Get<IEffectManager>();


            IOperatorTypeDescription OTD = EM.GetOperatorTypeDescription(iEP.ID);

            _Defaultpresetname = null;
            if (OTD != null && OTD.ExclusivePresenterName != "")
            {
                _Defaultpresetname = OTD.ExclusivePresenterName;
            }

            __iEP = iEP;

            bool Res = _EffectPropertyBag.Init(iEP, EditorDescriptionID, ExtendedParameters, EnableKeyframing);

            // try using alternate editor descriptions (if supported)
            if (!Res)
            {
                IOperatorEditorDescription altEditorDescription = GetAlternateEditorDescription();
                if (altEditorDescription != null)
                {
                    Res = _EffectPropertyBag.Init(iEP, altEditorDescription, ExtendedParameters, EnableKeyframing);
                }
            }

            if (Res == true)
            {
                // Only on success are collapsing enabled, TheBag listeners notified, and the
                // operator ID and lock state stored; after a failure _ID and PixieLocked keep
                // their values from the last successful Init.
                _EffectPropertyBag.TheBag.CanCollapse = true;
                OnBagChanged();
                _ID = iEP.ID;
                _pixieLocked = EM.IsLocked(_ID);
            }
            // Same guard as in SetRealPresetsFilter: the list is rebuilt even when the bag failed
            // to initialize, and the selected preset is then recomputed from iEP's parameter
            // values instead of being kept from the list rebuild.
            _IgnorePresetChanges = true;
            CreateExtendedPresetList();
            _IgnorePresetChanges = false;
            RefreshPresetNameFromParameters(iEP, EM);
            return Res;
        }

        protected virtual IOperatorEditorDescription GetAlternateEditorDescription()
        {
            return null;
        }

        /// <summary>
        /// Gets the pixie locked.
        /// </summary>
        /// <value>The pixie locked.</value>
        public bool PixieLocked
        {
            get
            {
                return _pixieLocked;
            }
        }

        /// <summary>
        /// Tests whether the given IOperatorProperty contains one of the predefined presets
        /// sets the current UI preset status and returns the preset name or null when none is found
        /// </summary>
        /// <returns>the preset name or null when none is found</returns>
        public string RefreshPresetNameFromParameters(IOperatorProperty iEP, IEffectManager iEM)
        {
            if (iEM == null)
            {
                iEM = PublicInterface.Get<IEffectManager>();
            }
            // nothing to do
            if (this._extendedPresetList == null || this._extendedPresetList.Count == 0 || iEP == null || iEM == null)
            {
                return null;
            }
            ExtendedPresetListEntry current_pre = null;

            // get according preset
            int index = iEM.IsPresetOrDefault(iEP, IgnoreParameterIDs);
            if (index == 0) // Just show default 
            {
                // --> ask extended preset list for "Default" string
                current_pre = _extendedPresetList[0];
            }
            else if (index > 0)
            {
                // this means its a -soft changeable- preset
                for (int i = 0; i < _extendedPresetList.Count; i++)
                {
                    // There is no break, so if several entries share the ID, the last one wins.
                    if (_extendedPresetList[i].Preset != null && _extendedPresetList[i].Preset.PresetID == index)
                    {
                        current_pre = _extendedPresetList[i];
                    }
                }
            }

            // This sets the backing field directly, bypassing the setter, so no
            // EffectPresetChanged is raised; it only reflects the matching state in the UI. A
            // negative index or an ID not in the (possibly filtered) list leaves the selection
            // null.
            _CurrentPreset = current_pre;
            OnPropertyChanged("CurrentPreset");

            // returning current preset name
            if (current_pre != null)
            {
                return current_pre.PresetName;
            }
            return null;
        }


        /// <summary>
        /// Updates the values.
        /// </summary>
        /// <param name="iOperatorProperty">The i operator property.</param>
        public void UpdateValues(IOperatorProperty iOperatorProperty)
        {
            _EffectPropertyBag.UpdateValues(iOperatorProperty);
            this.OnBagChanged();
        }

        /// <summary>
        /// Resets to default.
        /// </summary>
        public void ResetToDefault()
        {
        }


        /// <summary>
        /// Called when [bag changed].
        /// </summary>
        private void OnBagChanged()
        {
            OnPropertyChanged("TheBag");
        }

        /// <summary>
        /// Deinits this instance.
        /// </summary>
        protected void Deinit()
        {
            // Reinitializing with a null operator and ID 0 empties the bag; TheBag listeners are
            // notified so bound views refresh.
            _EffectPropertyBag.Init(null, 0, false, false);
            OnBagChanged();
        }

        /// <summary>
        /// Occurs when [effect parameters changed].
        /// </summary>
        public event EffectParametersChangedEventHandler EffectParametersChanged;

        /// <summary>
        /// Raises the <see cref="E:EffectParametersChanged"/> event.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <param name="bCommit">Whether the change is committed.</param>
        protected virtual void OnEffectParametersChanged(OperatorInterpolationAction[] actions, bool bCommit)
        {
            EffectParametersChangedEventHandler handler = EffectParametersChanged;
            if (handler != null)
            {
                handler(this, new EffectParametersChangedEventArgs(actions, bCommit));
            }
        }

        /// <summary>
        /// EffectParametersChanged2 Delegate
        /// </summary>
        public event EffectParametersChanged2EventHandler EffectParametersChanged2;

        /// <summary>
        /// Raises the <see cref="E:EffectParametersChanged2"/> event.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="cur_pos"></param>
        /// <param name="parameter_ids"></param>
        protected virtual void OnEffectParametersChanged2(OperatorParameterAction action, MTime cur_pos, int[] parameter_ids)
        {
            EffectParametersChanged2EventHandler handler = EffectParametersChanged2;
            if (handler != null)
            {
                handler(this, new EffectParametersChanged2EventArgs(action, cur_pos, parameter_ids));
            }
        }

        /// <summary>
        /// Occurs when [effect preset changed].
        /// </summary>
        public event Action<object, String> EffectPresetChanged;

        /// <summary>
        /// when someone else (key framer) notifies us what preset name it's keyframer is currently sending since it's keyframing feature changed
        /// </summary>
        /// <param name="PresetName"></param>
        protected virtual void OnEffectPresetChanged(string PresetName)
        {
            Action<object, String> handler = this.EffectPresetChanged;
            if (handler != null)
            {
                handler(this, PresetName);
            }
        }

        #region forwarded event from BAG
        /// <summary>
        /// DefaultPropertiesCreated Delegate
        /// to be reraised from BAG
        /// </summary>
        public event PropertyCreatedHandler DefaultPropertyCreated;

        protected void OnDefaultPropertyCreated(object sender, PropertyCreatedArgs e)
        {
            if (DefaultPropertyCreated != null)
            {
                DefaultPropertyCreated(sender, e);
            }
        }

        /// <summary>
        /// PropertyQueried Delegate
        /// to be reraised from BAG
        /// </summary>
        public event PropertyQueriedHander PropertyQueried;

        protected void OnPropertyQueried(object sender, PropertyQueriedArgs e)
        {
            if (PropertyQueried != null)
            {
                PropertyQueried(sender, e);
            }
        }

        /// <summary>
        /// PropertySetted Delegate
        /// to be reraised from BAG, warning!!! event app'ed by ValuePropertyBag / OperatorPropertyBag!!!
        /// </summary>
        public event PropertySettedHandler PropertySetted;

        protected void OnPropertySetted(object sender, PropertySettedArgs e)
        {
            if (PropertySetted != null)
            {
                PropertySetted(sender, e);
            }
        }

        #endregion forwarded event from BAG

        public event Action<String> GroupExpanded;

        private void BagChanged(ValuePropertyBase sender, String propertyName)
        {
            // use for CurveConfiguration and CurveSegmentClassifierParameters where the UI is assymetric (9_5099,9_5098)
            if ((sender is ValuePropertyBag) && (sender.Parent == _EffectPropertyBag.TheBag) && propertyName == "IsExpanded")
            {
                if (GroupExpanded != null)
                {
                    if ((sender as ValuePropertyBag).IsExpanded == true)
                        GroupExpanded(sender.Name);
                    else
                        GroupExpanded(null);
                }
            }
            else if (propertyName != "Hint" && propertyName != "HintCaption")
            {
                object actions;
                object parameter_ids;
                _EffectPropertyBag.GetActionsForModifiedProperty(sender, out actions, out parameter_ids);
                if (actions is OperatorInterpolationAction[])
                {
                    // The change counts as committed only once the property has finished changing,
                    // so interim values, for example during a drag, go out with bCommit false.
                    OnEffectParametersChanged(actions as OperatorInterpolationAction[], (sender.Changing == false));
                }
                else if (actions is OperatorParameterAction)
                {
                    OnEffectParametersChanged2((OperatorParameterAction)actions, this.CurrentPos, parameter_ids as int[]);
                }
            }
        }

        /// <summary>
        /// Gets the parameter ID for value property.
        /// </summary>
        /// <param name="BagItem">The bag item.</param>
        public int GetParameterIDForValueProperty(ValuePropertyBase BagItem)
        {
            return _EffectPropertyBag.GetParameterIDForValueProperty(BagItem);
        }


        public IList<bool> GetExpandedStates()
        {
            // A null result means "no state" and is distinct from an empty list; SetExpandedStates
            // ignores null.
            if (_EffectPropertyBag.TheBag == null)
                return null; // <- no state
            Collection<bool> _states = new Collection<bool>();
            GetExpandedStatesImpl(_EffectPropertyBag.TheBag, ref _states);
            return _states;
        }

        private void GetExpandedStatesImpl(ValuePropertyBag bag, ref Collection<bool> _states)
        {
            if (bag == null)
                return;

            // The parent's flag is added before its nested bags are visited, giving a depth-first
            // pre-order list; SetExpandedStatesImpl reads in exactly this order, so both walks
            // must recurse into the same nested bags.
            _states.Add(bag.IsExpanded);
            foreach (ValuePropertyBase prop in bag.ValuePropertyList)
            {
                if (prop is ValuePropertyBag)
                {
                    GetExpandedStatesImpl(prop as ValuePropertyBag, ref _states);
                }
            }
        }

        public void SetExpandedStates(IList<bool> _states)
        {
            if (_EffectPropertyBag.TheBag == null || _states == null)
                return;
            int idx = 0;
            SetExpandedStatesImpl(_EffectPropertyBag.TheBag, _states, ref idx);
        }

        private void SetExpandedStatesImpl(ValuePropertyBag bag, IList<bool> _states, ref int idx)
        {
            if (idx >= _states.Count)
                return;

            // States are applied in the same depth-first, parent-before-children order
            // GetExpandedStatesImpl records them, so a list taken from one bag tree only lines up
            // with a tree of the same shape; once idx passes the end, the remaining bags keep
            // their current state.
            bag.IsExpanded = _states[idx];
            idx++;
            foreach (ValuePropertyBase prop in bag.ValuePropertyList)
            {
                if (prop is ValuePropertyBag)
                {
                    SetExpandedStatesImpl(prop as ValuePropertyBag, _states, ref idx);
                }
            }
        }
    }
}
