// Stand-in for the native media engine, which is outside this code: the title commands of the
// font attributes panel on the text of a title (Titler.cs): the alignment and the flow of
// the selected text layers, and the selection of letters in the text being edited.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    /// <summary>
    /// Aligns the selected text (or the text being edited).
    /// </summary>
    [Serializable]
    public class SetTextLayerAlignmentCommand : TitleCommandBase, ISetTextLayerAlignmentCommand
    {
        private TextAlignTypes _align;

        public override Type CommandType { get { return typeof(ISetTextLayerAlignmentCommand); } }

        public TextAlignTypes AlignmentType { set { _align = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.SelectedTextLayers().Any() && _align != TextAlignTypes.Unknown;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<TitleChangedInfo> changes = new List<TitleChangedInfo>();
            foreach (Titler.TitleObject layer in titler.SelectedTextLayers().ToList())
            {
                layer.TextAlign = _align;
                changes.Add(Titler.Info(TitlerNotificationTypes.FontCurrent, layer.Id));
            }
            return changes;
        }

        public static void Register()
        {
            Register(typeof(SetTextLayerAlignmentCommand), typeof(SetTextLayerFlowCommand), typeof(SelectTextLayerTextTitleCommand));
        }
    }

    /// <summary>
    /// Sets the flow of the selected text (or the text being edited).
    /// </summary>
    [Serializable]
    public class SetTextLayerFlowCommand : TitleCommandBase, ISetTextLayerFlowCommand
    {
        private TextFlowTypes _flow;

        public override Type CommandType { get { return typeof(ISetTextLayerFlowCommand); } }

        public TextFlowTypes FlowType { set { _flow = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.SelectedTextLayers().Any() && _flow != TextFlowTypes.Unknown;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<TitleChangedInfo> changes = new List<TitleChangedInfo>();
            foreach (Titler.TitleObject layer in titler.SelectedTextLayers().ToList())
            {
                layer.TextFlow = _flow;
                changes.Add(Titler.Info(TitlerNotificationTypes.FontCurrent, layer.Id));
            }
            return changes;
        }
    }

    /// <summary>
    /// Selects letters of the text being edited (a count of zero puts the cursor at the start).
    /// </summary>
    [Serializable]
    public class SelectTextLayerTextTitleCommand : TitleCommandBase, ISelectTextLayerTextTitleCommand
    {
        private int _start;
        private int _count;

        public override Type CommandType { get { return typeof(ISelectTextLayerTextTitleCommand); } }

        public Int32 SelectStart { set { _start = value; } }
        public Int32 SelectCount { set { _count = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.EditLayer != 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            // The titler tells its listeners itself.
            titler.TextLayer_SetSelect(_start, _count);
            return new TitleChangedInfo[0];
        }
    }
}
