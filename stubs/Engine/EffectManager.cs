// Stand-in for the native media engine, which is outside this code: its effect manager. The
// engine's effect plug-ins are not in this code, so it has no plug-in directories: its operators
// are the stand-in's own (Operators.cs), which initialising the directories announces as added
// with the system group, before it tells each loading group as done. No licence unlocks an
// effect: every operator counts as locked.
using System;
using System.Collections.Generic;
using System.Drawing;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class EffectManager : IEffectManager
    {
        private readonly HashSet<OperatorLoadingPriority> _initialized = new HashSet<OperatorLoadingPriority>();

        public string Description
        {
            get { return "EffectManager"; }
        }

        public event OperatorManagerPrioGroupInitializedHandler PrioGroupInitialized;
        public event OperatorManagerPrioGroupInitializedHandler PostPrioGroupInitialized;

        /// <summary>
        /// Raised for each operator as it is loaded, and when the operators are reset.
        /// </summary>
        public event OperatorManagerChangedEventHandler Changed;

        public IList<string> Directories
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Loads the operators group by group: the stand-in's own are system operators.
        /// </summary>
        public void InitializeDirectories(IList<string> Pathes)
        {
            ReEnumerateOperators();
            foreach (OperatorLoadingPriority prio in new[] { OperatorLoadingPriority.System, OperatorLoadingPriority.Content })
            {
                bool bContinue = true;
                List<string> directories = new List<string>(Pathes);
                lock (_initialized)
                    _initialized.Add(prio);
                OperatorManagerPrioGroupInitializedHandler initialized = PrioGroupInitialized;
                if (initialized != null)
                    initialized(this, prio, directories, ref bContinue);
                OperatorManagerPrioGroupInitializedHandler postInitialized = PostPrioGroupInitialized;
                if (postInitialized != null)
                    postInitialized(this, prio, directories, ref bContinue);
                if (!bContinue)
                    break;
            }
        }

        public bool IsPrioGroupInitialized(OperatorLoadingPriority prio)
        {
            lock (_initialized)
                return _initialized.Contains(prio);
        }

        /// <summary>
        /// The directory holds no operators of the engine.
        /// </summary>
        public void UpdateDirectory(string Path)
        {
        }

        /// <summary>
        /// Announces each operator as added.
        /// </summary>
        public void ReEnumerateOperators()
        {
            OperatorManagerChangedEventHandler changed = Changed;
            foreach (EngineOperator op in EngineOperator.All)
            {
                if (changed != null)
                    changed(this, OperatorChangedAction.Add, op);
            }
        }

        /// <summary>
        /// Forgets the operators and the loaded groups.
        /// </summary>
        public void Reset()
        {
            lock (_initialized)
                _initialized.Clear();
            OperatorManagerChangedEventHandler changed = Changed;
            if (changed != null)
                changed(this, OperatorChangedAction.ResetAll, null);
        }

        public bool IsLocked(OperatorId ID)
        {
            return true;
        }

        /// <summary>
        /// The operator's editor; null for an operator the engine does not know.
        /// </summary>
        public IOperatorEditorDescription GetEditorDescription(OperatorId ID)
        {
            return EngineOperator.Find(ID);
        }

        public IOperatorTypeDescription GetOperatorTypeDescription(OperatorId ID) { return EngineOperator.Find(ID); }

        public IEffect GetEffectInstance(OperatorId ID) { throw new NotSupportedException(); }
        public IEffect GetEffectInstance(OperatorId ID, string PresetName) { throw new NotSupportedException(); }
        public IEffect GetEffectInstance(OperatorId ID, int PresetID) { throw new NotSupportedException(); }
        public object GetThumbnailSource(OperatorId ID, int presetId) { throw new NotSupportedException(); }
        public Bitmap GetDefaultStreamBitmap(int streamNumber) { throw new NotSupportedException(); }
        public IOperatorEditorDescription GetEditorDescription(OperatorId ID, int EditorID) { throw new NotSupportedException(); }
        public IOperatorProperty GetOperatorProperties(OperatorId ID) { throw new NotSupportedException(); }
        public IOperatorProperty GetOperatorProperties(OperatorId ID, int PresetID) { throw new NotSupportedException(); }
        public IOperatorInputs GetOperatorInputs(OperatorId ID) { throw new NotSupportedException(); }
        public IOperatorInitializationData GetInitializationData(OperatorId ID) { throw new NotSupportedException(); }
        public IOperatorPreset GetPreset(OperatorId ID, int PresetID) { throw new NotSupportedException(); }
        public int IsPresetOrDefault(IOperatorProperty iOP) { return IsPresetOrDefault(iOP, null); }

        /// <summary>
        /// The preset whose values the settings have (the parameters given aside): 0 for the
        /// operator's defaults; -1 for none.
        /// </summary>
        public int IsPresetOrDefault(IOperatorProperty iOP, int[] IgnoreParameterIds)
        {
            EngineOperator op = iOP == null ? null : EngineOperator.Find(iOP.ID);
            return op == null ? -1 : op.PresetOf(iOP, IgnoreParameterIds);
        }
        public string V1PluginPath { get { throw new NotSupportedException(); } }
        public string V2PluginPath { get { throw new NotSupportedException(); } }
        public string SystemAudioPath { get { throw new NotSupportedException(); } }
        public string VSTPath { get { throw new NotSupportedException(); } }
        public string SmartPath { get { throw new NotSupportedException(); } }
        public string ContentPath { get { throw new NotSupportedException(); } }
    }
}
