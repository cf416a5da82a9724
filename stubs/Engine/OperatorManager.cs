// Stand-in for the native media engine, which is outside this code: its operator manager. The
// engine's operators are the stand-in's own (Operators.cs): it describes them, by their id or by
// a property XML that names them, and answers their settings, presets and inputs; every other
// look-up answers "no such operator", and a property keeps what it has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class OperatorManager : IOperatorManager
    {
        public string Description
        {
            get { return "OperatorManager"; }
        }

        public IOperatorTypeDescription GetOperatorTypeDescription(OperatorId ID) { return EngineOperator.Find(ID); }
        public IOperatorTypeDescription GetOperatorTypeDescription(XmlDocument xml) { return EngineOperator.Find(xml); }
        public IOperatorEditorDescription GetEditorDescription(OperatorId ID) { return EngineOperator.Find(ID); }

        /// <summary>
        /// An operator has one editor, the first.
        /// </summary>
        public IOperatorEditorDescription GetEditorDescription(OperatorId ID, int EditorID) { return EditorID == 0 ? EngineOperator.Find(ID) : null; }

        /// <summary>
        /// The settings of the operator's preset (0: its defaults).
        /// </summary>
        public IOperatorProperty GetOperatorProperties(OperatorId ID, int PresetID)
        {
            EngineOperator op = EngineOperator.Find(ID);
            return op == null ? null : op.PresetProperty(PresetID);
        }

        public IOperatorProperty GetOperatorProperties(XmlDocument xml, bool bWritable) { return EffectProperty.FromXml(xml); }
        public IOperatorInitializationData GetInitializationData(OperatorId ID) { return null; }

        public IOperatorInputs GetOperatorInputs(XmlDocument xml)
        {
            EngineOperator op = EngineOperator.Find(xml);
            return op == null ? null : new OperatorInputs(op, null);
        }

        public IOperatorButtons GetOperatorButtons(XmlDocument xml) { return null; }

        /// <summary>
        /// No operator version holds elements to add: the property stays as it is.
        /// </summary>
        public IOperatorProperty GetUpdatedOperatorProperties(IOperatorProperty inProp) { return inProp; }

        /// <summary>
        /// The engine's content folder, beside the program; the stand-in puts no content there.
        /// </summary>
        public string ContentPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"); }
        }

        public event OperatorManagerPrioGroupInitializedHandler PrioGroupInitialized { add { } remove { } }
        public event OperatorManagerPrioGroupInitializedHandler PostPrioGroupInitialized { add { } remove { } }
        public event OperatorManagerChangedEventHandler Changed { add { } remove { } }

        public IOperatorProperty GetUpdatedOperatorProperties(IOperatorProperty inProp, IOperatorProperty defaultProp) { throw new NotSupportedException(); }
        public IOperatorEditorDescription GetOperatorEditorDescription(XmlDocument xml) { throw new NotSupportedException(); }
        public IOperatorProperty GetOperatorProperties(OperatorId ID) { throw new NotSupportedException(); }
        public IOperatorInputs GetOperatorInputs(OperatorId ID) { throw new NotSupportedException(); }
        public IOperatorPreset GetPreset(OperatorId ID, int PresetID) { throw new NotSupportedException(); }
        public int IsPresetOrDefault(IOperatorProperty iOP) { throw new NotSupportedException(); }
        public int IsPresetOrDefault(IOperatorProperty iOP, int[] IgnoreParameterIds) { throw new NotSupportedException(); }
        public string V1PluginPath { get { throw new NotSupportedException(); } }
        public string V2PluginPath { get { throw new NotSupportedException(); } }
        public string SystemAudioPath { get { throw new NotSupportedException(); } }
        public string VSTPath { get { throw new NotSupportedException(); } }
        public string SmartPath { get { throw new NotSupportedException(); } }
        public IList<string> Directories { get { throw new NotSupportedException(); } }
        public void InitializeDirectories(IList<string> Pathes) { throw new NotSupportedException(); }
        public void UpdateDirectory(string Path) { throw new NotSupportedException(); }
        public void ReEnumerateOperators() { throw new NotSupportedException(); }
        public bool IsPrioGroupInitialized(OperatorLoadingPriority prio) { throw new NotSupportedException(); }
    }
}
