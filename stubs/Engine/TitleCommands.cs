// Stand-in for the native media engine, which is outside this code: the title commands that the
// title editor runs on the titler of a title (Titler.cs): creating a text layer, changing the
// font of the selected text, selecting, grouping, moving, reordering, hiding and deleting layers, and typing
// into the text being edited; and what all title commands share. A command finds its titler by its
// InstanceId, and puts the titler back as it was on undo; a simulated (preview) command is taken
// back by the next title command or by its cancel command.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    /// <summary>
    /// What the title commands share: the titler they change (by instance id), undo by putting
    /// the titler's layers and selection back as they were, and the cancelling of a preview.
    /// </summary>
    [Serializable]
    public abstract class TitleCommandBase : EngineCommand, ITitleCommand, ICommandControl
    {
        private int _instanceId;
        private Titler.State _before;
        private Titler.State _after;

        public ID SourceId { set { } }
        public Int32 InstanceId { set { _instanceId = value; } }

        protected Titler Titler
        {
            get { return Titler.FromInstance(_instanceId); }
        }

        public override CommandContext OperationContext
        {
            get { return Titler == null ? CommandContext.Empty : new CommandContext(Titler); }
        }

        public override bool CanDo()
        {
            return Titler != null && CanEdit(Titler);
        }

        protected abstract bool CanEdit(Titler titler);

        /// <summary>
        /// Makes the change; returns what the titler's listeners are told.
        /// </summary>
        protected abstract IEnumerable<TitleChangedInfo> Edit(Titler titler);

        /// <summary>
        /// Takes back the titler's preview.
        /// </summary>
        public override ICommand CancelSimulationCommand
        {
            get { return new CancelSimulationTitleCommand { InstanceId = _instanceId, Simulate = true }; }
        }

        /// <summary>
        /// What undo puts back, from the titler's state before the change.
        /// </summary>
        protected virtual Titler.State Before(Titler titler, Titler.State state)
        {
            return state;
        }

        public override void Do()
        {
            Titler titler = Titler;
            if (!CanDo())
            {
                Success = false;
                return;
            }
            _before = Before(titler, titler.BeginChange(Simulate));
            TitleChangedInfo[] changes = Edit(titler).ToArray();
            _after = titler.GetState();
            Success = true;
            titler.Notify(changes);
        }

        /// <summary>
        /// A titler that is gone (its title closed) has nothing to put back.
        /// </summary>
        public override void Undo()
        {
            if (Titler != null)
                Titler.SetState(_before);
        }

        public override void Redo()
        {
            if (Titler != null)
                Titler.SetState(_after);
        }

        /// <summary>
        /// The given objects, or the selection when none are given.
        /// </summary>
        protected static IList<int> ObjectsOrSelection(Titler titler, IList<int> ids)
        {
            return (ids ?? titler.Selection).Where(id => titler[id] != null).ToList();
        }

        /// <summary>
        /// The look, or a new default look when there is none of that id (-1).
        /// </summary>
        protected static int LookOrDefault(Titler titler, int lookId)
        {
            return titler.GetLookDetailCount(lookId) > 0 ? lookId : titler.CreateDefaultLook();
        }

        /// <summary>
        /// Selects new layers; what the titler's listeners are told of them.
        /// </summary>
        protected static IEnumerable<TitleChangedInfo> Created(Titler titler, IList<int> ids)
        {
            titler.SetSelection(ids);
            return ids.SelectMany(id => new[] { Titler.Info(TitlerNotificationTypes.ObjectsCreated, id), Titler.Info(TitlerNotificationTypes.ObjectAdded, id) })
                .Concat(new[] { Titler.Info(TitlerNotificationTypes.SelectSet, ids.FirstOrDefault()) }).ToList();
        }

        public static void Register()
        {
            Register(typeof(CreateTextLayerTitleCommand), typeof(SetTextLayerFontTitleCommand), typeof(SelectObjectsTitleCommand),
                typeof(ClearObjectSelectionTitleCommand), typeof(ReconnectObjectTitleCommand), typeof(OrderObjectTitleCommand),
                typeof(SetObjectVisibilityTitleCommand), typeof(DestroyObjectsTitleCommand), typeof(InsertStringIntoTextLayerTitleCommand),
                typeof(GroupObjectsTitleCommand), typeof(PrepareTitleCommand));
            Register(TitleObjectCommands.Classes);
            TitleParameters.Publish();
            TitleDocument.HoldDefaultTitle();
        }
    }

    /// <summary>
    /// Takes back the preview of a simulated title command.
    /// </summary>
    [Serializable]
    public class CancelSimulationTitleCommand : TitleCommandBase
    {
        public override Type CommandType { get { return typeof(ITitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return true;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            throw new NotSupportedException();
        }

        public override void Do()
        {
            if (Titler != null)
                Titler.CancelSimulation();
            Success = true;
        }
    }

    /// <summary>
    /// Makes a text layer in front of the others at a point of the scene, with a font of the font
    /// table (or a plain one), and selects it.
    /// </summary>
    [Serializable]
    public class CreateTextLayerTitleCommand : TitleCommandBase, ICreateTextLayerTitleCommand
    {
        private string _text = "Your Text Here";
        private int _fontId;
        private int _lookId;
        private double _x;
        private double _y;
        private TextAlignTypes _align = TextAlignTypes.Center;
        private TextFlowTypes _flow = TextFlowTypes.LeftToRightTopToBottom;

        public override Type CommandType { get { return typeof(ICreateTextLayerTitleCommand); } }

        public string InitialText { set { _text = value; } }
        public Int32 FontId { set { _fontId = value; } }
        public Int32 LookId { set { _lookId = value; } }
        public double PositionX { set { _x = value; } }
        public double PositionY { set { _y = value; } }
        public TextAlignTypes TextAlignType { set { _align = value; } }
        public TextFlowTypes TextFlowType { set { _flow = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _text != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            Titler.TitleObject layer = titler.NewObject(TitlerObjectTypes.Text, _text, titler.GetScene());
            layer.Text = _text;
            layer.Font = titler.FontOf(_fontId) ?? new Titler.Font { FontFamily = "Arial", PointsHeight = 48 };
            layer.LookId = LookOrDefault(titler, _lookId);
            layer.X = _x;
            layer.Y = _y;
            layer.Width = Math.Max(0.05, 0.02 * _text.Length);
            layer.Height = 0.1;
            layer.TextAlign = _align;
            layer.TextFlow = _flow;
            return Created(titler, new[] { layer.Id });
        }
    }

    /// <summary>
    /// Changes the font of the selected text: what is set is changed, the rest stays.
    /// </summary>
    [Serializable]
    public class SetTextLayerFontTitleCommand : TitleCommandBase, ISetTextLayerFontTitleCommand
    {
        private string _family;
        private int? _size;
        private bool _grow;
        private bool _shrink;
        private bool? _italic;
        private bool? _bold;
        private bool? _underline;
        private bool? _strikeout;

        public override Type CommandType { get { return typeof(ISetTextLayerFontTitleCommand); } }

        public string FontFamily { set { _family = value; } }
        public Int32 FontSize { set { _size = value; } }
        public bool FontSizeGrowRelative { set { _grow = value; } }
        public bool FontSizeShrinkRelative { set { _shrink = value; } }
        public bool IsItalic { set { _italic = value; } }
        public bool IsBold { set { _bold = value; } }
        public bool IsUnderline { set { _underline = value; } }
        public bool IsStrikeout { set { _strikeout = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.SelectedTextLayers().Any() && (_size == null || _size > 0);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<TitleChangedInfo> changes = new List<TitleChangedInfo>();
            foreach (Titler.TitleObject layer in titler.SelectedTextLayers().ToList())
            {
                Titler.Font font = layer.Font;
                if (!string.IsNullOrEmpty(_family))
                    font.FontFamily = _family;
                if (_size.HasValue)
                    font.PointsHeight = _size.Value;
                else if (_grow)
                    font.PointsHeight = titler.GrowFontSize(font.PointsHeight, 1);
                else if (_shrink)
                    font.PointsHeight = titler.GrowFontSize(font.PointsHeight, -1);
                font.IsItalic = _italic ?? font.IsItalic;
                font.IsBold = _bold ?? font.IsBold;
                font.IsUnderline = _underline ?? font.IsUnderline;
                font.IsStrikeThrough = _strikeout ?? font.IsStrikeThrough;
                changes.Add(Titler.Info(TitlerNotificationTypes.FontCurrent, layer.Id));
                changes.Add(Titler.Info(TitlerNotificationTypes.ParameterChange, layer.Id, "Font"));
            }
            return changes;
        }
    }

    /// <summary>
    /// Selects the objects (replacing the selection), or toggles them in the selection.
    /// </summary>
    [Serializable]
    public class SelectObjectsTitleCommand : TitleCommandBase, ISelectObjectsTitleCommand
    {
        private IList<int> _ids;
        private bool _toggle;

        public override Type CommandType { get { return typeof(ISelectObjectsTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public bool Toggle { set { _toggle = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _ids != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            IEnumerable<int> selection = _ids;
            if (_toggle)
                selection = titler.Selection.Except(_ids).Concat(_ids.Where(id => !titler.Selection.Contains(id))).ToList();
            titler.SetSelection(selection);
            return new[] { Titler.Info(titler.Selection.Count > 0 ? TitlerNotificationTypes.SelectSet : TitlerNotificationTypes.SelectClear, 0) };
        }
    }

    [Serializable]
    public class ClearObjectSelectionTitleCommand : TitleCommandBase, IClearObjectSelectionTitleCommand
    {
        public override Type CommandType { get { return typeof(IClearObjectSelectionTitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return true;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.SetSelection(new int[0]);
            return new[] { Titler.Info(TitlerNotificationTypes.SelectClear, 0) };
        }
    }

    /// <summary>
    /// Moves objects into a parent (the scene or a group), right behind an object of it (or in
    /// front of all), in their order. An object can't go into itself.
    /// </summary>
    [Serializable]
    public class ReconnectObjectTitleCommand : TitleCommandBase, IReconnectObjectTitleCommand
    {
        private IList<int> _ids;
        private int _afterId;
        private int _parentId;

        public override Type CommandType { get { return typeof(IReconnectObjectTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public Int32 AfterObjectId { set { _afterId = value; } }
        public Int32 NewParentId { set { _parentId = value; } }

        protected override bool CanEdit(Titler titler)
        {
            IList<int> ids = ObjectsOrSelection(titler, _ids);
            Titler.TitleObject parent = titler[_parentId];
            return ids.Count > 0 && parent != null && (_parentId == titler.GetScene() || parent.Type == TitlerObjectTypes.Group)
                && !ids.Any(id => titler.IsInside(_parentId, id))
                && (_afterId == 0 || (parent.Children.Contains(_afterId) && !ids.Contains(_afterId)));
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            IList<int> ids = ObjectsOrSelection(titler, _ids);
            titler.MoveObjects(ids, _parentId, _afterId);
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.ConnectionMoved, id))
                .Concat(new[] { Titler.Info(TitlerNotificationTypes.ConnectionChanged, _parentId, "layers") });
        }
    }

    /// <summary>
    /// Brings objects forward or to the front of their parent, or sends them backward or to the
    /// back.
    /// </summary>
    [Serializable]
    public class OrderObjectTitleCommand : TitleCommandBase, IOrderObjectTitleCommand
    {
        private IList<int> _ids;
        private OrderTypes _order;

        public override Type CommandType { get { return typeof(IOrderObjectTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public Int32 AfterObjectId { set { } }
        public OrderTypes OrderType { set { _order = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return ObjectsOrSelection(titler, _ids).Count > 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            IList<int> ids = ObjectsOrSelection(titler, _ids);
            foreach (IGrouping<int, int> siblings in ids.GroupBy(id => titler[id].ParentId))
            {
                List<int> children = titler[siblings.Key].Children;
                List<int> moved = children.Where(siblings.Contains).ToList();
                int first = children.IndexOf(moved[0]);
                int last = children.IndexOf(moved[moved.Count - 1]);
                children.RemoveAll(moved.Contains);
                int index;
                switch (_order)
                {
                    case OrderTypes.BringToFront: index = 0; break;
                    case OrderTypes.SendToBack: index = children.Count; break;
                    case OrderTypes.BringForward: index = Math.Max(0, first - 1); break;
                    default: index = Math.Min(children.Count, last - moved.Count + 2); break;
                }
                children.InsertRange(index, moved);
            }
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.ConnectionMoved, id))
                .Concat(new[] { Titler.Info(TitlerNotificationTypes.ConnectionChanged, 0, "layers") });
        }
    }

    /// <summary>
    /// Shows or hides a layer or a detail of a look.
    /// </summary>
    [Serializable]
    public class SetObjectVisibilityTitleCommand : TitleCommandBase, ISetObjectVisibilityTitleCommand
    {
        private int _id;
        private bool _visible;

        public override Type CommandType { get { return typeof(ISetObjectVisibilityTitleCommand); } }

        public Int32 ObjectId { set { _id = value; } }
        public bool IsVisible { set { _visible = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.IsObjectLayerType(_id) || titler.GetObjectType(_id) == TitlerObjectTypes.Detail;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler[_id].IsVisible = _visible;
            return new[] { Titler.Info(TitlerNotificationTypes.ObjectsVisibleChange, _id) };
        }
    }

    /// <summary>
    /// Deletes the selected layers (and the layers inside them).
    /// </summary>
    [Serializable]
    public class DestroyObjectsTitleCommand : TitleCommandBase, IDestroyObjectsTitleCommand
    {
        public override Type CommandType { get { return typeof(IDestroyObjectsTitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.Selection.Count > 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<int> ids = titler.Selection.ToList();
            foreach (int id in ids)
                titler.RemoveObject(id);
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.ObjectDeleted, id))
                .Concat(new[] { Titler.Info(TitlerNotificationTypes.SelectClear, 0) });
        }
    }

    /// <summary>
    /// Types text at the cursor of the text being edited, over the selected letters when asked.
    /// </summary>
    [Serializable]
    public class InsertStringIntoTextLayerTitleCommand : TitleCommandBase, IInsertStringIntoTextLayerTitleCommand
    {
        private string _text;
        private bool _deleteSelected;

        public override Type CommandType { get { return typeof(IInsertStringIntoTextLayerTitleCommand); } }

        public string Text { set { _text = value; } }
        public bool DeleteSelected { set { _deleteSelected = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.EditLayer != 0 && _text != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            // The titler tells its listeners itself.
            titler.TextLayer_InsertText(_text, 0, 0, 0, false, _deleteSelected);
            return new TitleChangedInfo[0];
        }
    }

    /// <summary>
    /// Puts objects of one parent into a new group layer, where the front one of them was, named
    /// with the prefix and a number; the group can come selected.
    /// </summary>
    [Serializable]
    public class GroupObjectsTitleCommand : TitleCommandBase, IGroupObjectsTitleCommand
    {
        private IList<int> _ids;
        private string _prefix = "Group ";
        private bool _selectGroup;

        public override Type CommandType { get { return typeof(IGroupObjectsTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public string TranslatedGroupLayerNamePrefix { set { _prefix = value; } }
        public bool SelectGroupObject { set { _selectGroup = value; } }

        protected override bool CanEdit(Titler titler)
        {
            IList<int> ids = ObjectsOrSelection(titler, _ids);
            return ids.Count > 0 && ids.Select(id => titler[id].ParentId).Distinct().Count() == 1;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            int parentId = titler[ObjectsOrSelection(titler, _ids)[0]].ParentId;
            List<int> children = titler[parentId].Children;
            List<int> ids = children.Where(ObjectsOrSelection(titler, _ids).Contains).ToList();
            int afterId = children.IndexOf(ids[0]) == 0 ? 0 : children[children.IndexOf(ids[0]) - 1];
            int number = titler.GetTopLevelLayers().Count(id => titler.GetObjectType(id) == TitlerObjectTypes.Group) + 1;
            Titler.TitleObject group = titler.NewObject(TitlerObjectTypes.Group, _prefix + number, parentId);
            titler.MoveObjects(new[] { group.Id }, parentId, afterId);
            titler.MoveObjects(ids, group.Id, 0);
            if (_selectGroup)
                titler.SetSelection(new[] { group.Id });
            return new[]
            {
                Titler.Info(TitlerNotificationTypes.ObjectsCreated, group.Id),
                Titler.Info(TitlerNotificationTypes.ConnectionChanged, parentId, "layers"),
                Titler.Info(TitlerNotificationTypes.SelectSet, group.Id)
            };
        }
    }

    /// <summary>
    /// Shows a title (found by its object) in a video's format, and for a duration when one is
    /// given; undo puts back the format and the duration it had.
    /// </summary>
    [Serializable]
    public class PrepareTitleCommand : EngineCommand, IPrepareTitleCommand
    {
        private ID _title;
        private VideoFormat? _format;
        private double? _duration;
        private VideoFormat _formatBefore;
        private double _durationBefore;

        public override Type CommandType { get { return typeof(IPrepareTitleCommand); } }
        public VideoFormat VideoFormat { set { _format = value; } }
        public MTime Duration { set { _duration = value.IsAssigned ? (double)value : (double?)null; } }

        public bool SetObject(ID id)
        {
            _title = id;
            return Titles.Of(id) != null;
        }

        public override bool CanDo()
        {
            return Titles.Of(_title) != null && (_format != null || _duration > 0);
        }

        public override void Do()
        {
            Titler titler = Titles.Of(_title);
            Success = CanDo();
            if (!Success)
                return;
            _formatBefore = titler.SceneFormat;
            _durationBefore = titler.GetSceneDuration();
            Set(titler, _format ?? _formatBefore, _duration ?? _durationBefore);
        }

        public override void Undo() { Set(Titles.Of(_title), _formatBefore, _durationBefore); }
        public override void Redo() { Set(Titles.Of(_title), _format ?? _formatBefore, _duration ?? _durationBefore); }

        private static void Set(Titler titler, VideoFormat format, double duration)
        {
            titler.SetFormat(format);
            if (duration == titler.GetSceneDuration())
                return;
            titler.Scene.Values["Duration"] = duration;
            titler.Notify(Titler.Info(TitlerNotificationTypes.SceneChange, titler.GetScene()));
        }
    }
}
