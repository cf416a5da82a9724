// Stand-in for the native media engine, which is outside this code: the title commands that the
// title editor runs on the layers, looks, background, disc menu buttons and scene of a title
// (Titler.cs): dragging the handles of the selection, moving, aligning, spacing and placing layers,
// selecting by region, ungrouping and regrouping, making shape, media and button layers, pasting
// layers, moving the cursor and selecting words and lines of the text being edited and committing
// its typing, looks and their details and fills, motions, the background and its audio, the
// scene's duration and parameters, the settings of disc menu buttons, and the length of a title
// in a movie. Each puts the titler back as it was on undo (TitleCommandBase).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;

namespace EngineStandIn
{
    /// <summary>
    /// What the commands of this file share: the bounds of layers and their moving and sizing,
    /// the names of library records, the fills, and the classes to register.
    /// </summary>
    public static class TitleObjectCommands
    {
        public static readonly Type[] Classes =
        {
            typeof(AdjustObjectTitleCommand), typeof(MoveObjectTitleCommand), typeof(AlignObjectsTitleCommand),
            typeof(SpaceObjectsTitleCommand), typeof(PositionObjectsTitleCommand), typeof(SelectRegionTitleCommand),
            typeof(UngroupObjectsTitleCommand), typeof(RegroupObjectsTitleCommand), typeof(CreateShapeLayerTitleCommand),
            typeof(CreateMediaLayersTitleCommand), typeof(CreateShapeLayersWithMediaTitleCommand), typeof(CreateDVDButtonLayersTitleCommand),
            typeof(PasteXMLDataTitleCommand), typeof(MoveTextLayerCursorTitleCommand), typeof(SelectTextLayerWordTitleCommand),
            typeof(SelectTextLayerLineTitleCommand), typeof(EditTextLayerTextTitleCommand), typeof(ApplyLookTitleCommand),
            typeof(AddMotionTitleCommand), typeof(AddDetailTitleCommand), typeof(DeleteDetailTitleCommand), typeof(ReorderDetailTitleCommand),
            typeof(SaveLookTitleCommand), typeof(SetParameterTitleCommand), typeof(SetBoolParameterSceneCommand),
            typeof(SetDoubleParameterSceneCommand), typeof(UpdateDoubleDetailTitleCommand), typeof(UpdateFillColorDetailTitleCommand),
            typeof(UpdateFillGradientDetailTitleCommand), typeof(UpdateFillImageDetailTitleCommand), typeof(ApplyImageToFaceDetailTitleCommand),
            typeof(SetFillVideoMarkInTitleCommand), typeof(DeleteBackgroundTitleCommand), typeof(RemoveBackgroundAudioTitleCommand),
            typeof(SetBackgroundAudioTitleCommand), typeof(SetBackgroundAudioFadeDurationTitleCommand), typeof(SetBackgroundWithMediaTitleCommand),
            typeof(SetBackgroundFitModeTitleCommand), typeof(SetBackgroundLumaKeyerTitleCommand), typeof(SetBackgroundOpacityTitleCommand),
            typeof(SetBackgroundWithColorTitleCommand), typeof(SetBackgroundWithGradientTitleCommand), typeof(SetDurationTitleCommand),
            typeof(CreateDVDButtonFromSelectionTitleCommand), typeof(RemoveDVDButtonFromSelectionTitleCommand),
            typeof(SetDVDButtonAsDefaultFromSelectionTitleCommand), typeof(SetDVDButtonColorsTitleCommand),
            typeof(SetDVDButtonHighlightFromSelectionTitleCommand), typeof(SetDVDButtonStillThumbnailFromSelectionTitleCommand),
            typeof(SetDVDButtonTypeFromSelectionTitleCommand), typeof(SetSequenceTitleDurationTitleCommand)
        };

        /// <summary>
        /// Left, bottom, right and top of the layers (scene coordinates, y up).
        /// </summary>
        public static double[] Bounds(IEnumerable<Titler.TitleObject> layers)
        {
            List<Titler.TitleObject> all = layers.ToList();
            if (all.Count == 0)
                return new double[4];
            return new[]
            {
                all.Min(l => l.X - l.Width / 2), all.Min(l => l.Y - l.Height / 2),
                all.Max(l => l.X + l.Width / 2), all.Max(l => l.Y + l.Height / 2)
            };
        }

        public static void Shift(IEnumerable<Titler.TitleObject> layers, double dx, double dy)
        {
            foreach (Titler.TitleObject layer in layers)
            {
                layer.X += dx;
                layer.Y += dy;
            }
        }

        /// <summary>
        /// Places and sizes the layers so that what lay in the one box lies alike in the other.
        /// </summary>
        public static void Place(IEnumerable<Titler.TitleObject> layers, double[] from, double[] to)
        {
            double kx = from[2] > from[0] ? (to[2] - to[0]) / (from[2] - from[0]) : 1;
            double ky = from[3] > from[1] ? (to[3] - to[1]) / (from[3] - from[1]) : 1;
            foreach (Titler.TitleObject layer in layers)
            {
                layer.X = to[0] + (layer.X - from[0]) * kx;
                layer.Y = to[1] + (layer.Y - from[1]) * ky;
                layer.Width *= kx;
                layer.Height *= ky;
            }
        }

        /// <summary>
        /// The sides a handle pulls: -1 left or bottom, 1 right or top, 0 neither.
        /// </summary>
        public static int[] Sides(HandleTypes handle)
        {
            switch (handle)
            {
                case HandleTypes.HandleTypeResizeTopLeft: return new[] { -1, 1 };
                case HandleTypes.HandleTypeResizeTopRight: return new[] { 1, 1 };
                case HandleTypes.HandleTypeResizebottomLeft: return new[] { -1, -1 };
                case HandleTypes.HandleTypeResizeBottomRight: return new[] { 1, -1 };
                case HandleTypes.HandleTypeHorzResizeMiddleTop: return new[] { 0, 1 };
                case HandleTypes.HandleTypeHorzResizeMiddleBottom: return new[] { 0, -1 };
                case HandleTypes.HandleTypeVertResizeMiddleLeft: return new[] { -1, 0 };
                case HandleTypes.HandleTypeVertResizeMiddleRight: return new[] { 1, 0 };
                default: return new[] { 0, 0 };
            }
        }

        /// <summary>
        /// The name of a library record, or its id when the library doesn't hold it.
        /// </summary>
        public static string RecordName(Guid guid)
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            IDbObject item = query == null ? null : query.GetDbObject(guid);
            return item != null && item.Record != null ? item.Record.DisplayName : guid.ToString();
        }

        /// <summary>
        /// Whether a library record is a video (else it is taken for a picture).
        /// </summary>
        public static bool IsVideo(Guid guid)
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            IDbObject item = query == null ? null : query.GetDbObject(guid);
            return item != null && item.Record != null && PublicInterface.Get<IAssetTypeRegistry>().GetTypeNameById(item.Record.AssetType) == "Video";
        }

        public static Guid RecordOf(object insertInfo)
        {
            RecordInsertInfo record = insertInfo as RecordInsertInfo;
            SceneInsertInfo scene = insertInfo as SceneInsertInfo;
            return record != null ? record.RecordGuid : scene != null ? scene.SuperRecordId : Guid.Empty;
        }

        public static Titler.ImageValue Media(object insertInfo, string fallbackName)
        {
            Guid guid = RecordOf(insertInfo);
            return new Titler.ImageValue
            {
                Type = guid != Guid.Empty && IsVideo(guid) ? ParameterTypes.Video : ParameterTypes.Image,
                ImageName = guid != Guid.Empty ? RecordName(guid) : fallbackName,
                SourceRefID = -1
            };
        }

        /// <summary>
        /// Gives a detail of a look its fill, in place of the one it had.
        /// </summary>
        public static TitleChangedInfo SetFill(Titler.TitleObject detail, IParameterValue fill)
        {
            detail.Parameters.RemoveAll(p => p.Type != ParameterTypes.Double);
            detail.Parameters.Insert(0, fill);
            return Titler.Info(TitlerNotificationTypes.ParameterChange, detail.Id, "Fill");
        }

        /// <summary>
        /// Gives the scene a background (keeping the id of the one it had).
        /// </summary>
        public static TitleChangedInfo SetBackground(Titler titler, BackgroundType type, object fill)
        {
            titler.Scene.Values["BackgroundId"] = titler.GetBackgroundID() != -1 ? titler.GetBackgroundID() : titler.NewId();
            titler.Scene.Values["BackgroundType"] = type;
            titler.Scene.Values["Background"] = fill;
            return Titler.Info(TitlerNotificationTypes.BackgroundChange, titler.GetScene());
        }

        public static TitleChangedInfo Info(TitlerNotificationTypes type, int id1, int id2, int id3)
        {
            TitleChangedInfo info = Titler.Info(type, id1);
            info.ObjectId2 = id2;
            info.ObjectId3 = id3;
            return info;
        }
    }

    #region Place, size and turn of layers

    /// <summary>
    /// Drags a handle of the selection from where the drag began (the point the titler was last
    /// asked about) to the current point: moves, turns or sizes the selected layers. A corner
    /// dragged with Shift keeps the selection's proportions; in the other mode the selection
    /// sizes about its centre.
    /// </summary>
    [Serializable]
    public class AdjustObjectTitleCommand : TitleCommandBase, IAdjustObjectTitleCommand
    {
        private HandleTypes _handle;
        private double _x;
        private double _y;
        private bool _shift;
        private bool _alt;

        public override Type CommandType { get { return typeof(IAdjustObjectTitleCommand); } }

        public HandleTypes HandleType { set { _handle = value; } }
        public double CurrentX { set { _x = value; } }
        public double CurrentY { set { _y = value; } }
        public bool Shift { set { _shift = value; } }
        public bool AltMode { set { _alt = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.Leaves(titler.Selection).Any() && (_handle == HandleTypes.HandleTypeMove || _handle == HandleTypes.HandleTypeRotate
                || TitleObjectCommands.Sides(_handle).Any(s => s != 0));
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<Titler.TitleObject> layers = titler.Leaves(titler.Selection).ToList();
            double[] box = TitleObjectCommands.Bounds(layers);
            double dx = _x - titler.PointerX, dy = titler.PointerY - _y;
            if (_handle == HandleTypes.HandleTypeMove)
            {
                TitleObjectCommands.Shift(layers, dx, dy);
            }
            else if (_handle == HandleTypes.HandleTypeRotate)
            {
                double cx = (box[0] + box[2]) / 2, cy = (box[1] + box[3]) / 2;
                double angle = Math.Atan2(-_y - cy, _x - cx) - Math.Atan2(-titler.PointerY - cy, titler.PointerX - cx);
                foreach (Titler.TitleObject layer in layers)
                {
                    double x = layer.X - cx, y = layer.Y - cy;
                    layer.X = cx + x * Math.Cos(angle) - y * Math.Sin(angle);
                    layer.Y = cy + x * Math.Sin(angle) + y * Math.Cos(angle);
                    layer.Rotation += angle * 180 / Math.PI;
                }
            }
            else
            {
                int[] sides = TitleObjectCommands.Sides(_handle);
                int times = _alt ? 2 : 1;
                double width = box[2] - box[0], height = box[3] - box[1];
                double newWidth = Math.Max(0.01, width + sides[0] * dx * times), newHeight = Math.Max(0.01, height + sides[1] * dy * times);
                if (_shift && sides[0] != 0 && sides[1] != 0 && width > 0 && height > 0)
                {
                    double scale = Math.Max(newWidth / width, newHeight / height);
                    newWidth = width * scale;
                    newHeight = height * scale;
                }
                double left = _alt ? (box[0] + box[2] - newWidth) / 2 : sides[0] < 0 ? box[2] - newWidth : box[0];
                double bottom = _alt ? (box[1] + box[3] - newHeight) / 2 : sides[1] < 0 ? box[3] - newHeight : box[1];
                TitleObjectCommands.Place(layers, box, new[] { left, bottom, left + newWidth, bottom + newHeight });
            }
            return layers.Select(l => Titler.Info(TitlerNotificationTypes.ParameterChange, l.Id, "Position")).ToList();
        }
    }

    /// <summary>
    /// Nudges the selected layers by a number of the scene's pixels (one when none is given).
    /// </summary>
    [Serializable]
    public class MoveObjectTitleCommand : TitleCommandBase, IMoveObjectTitleCommand
    {
        private int _pixels;
        private MoveDirection _direction;

        public override Type CommandType { get { return typeof(IMoveObjectTitleCommand); } }

        public int NumberOfPixels { set { _pixels = value; } }
        public MoveDirection Direction { set { _direction = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.Leaves(titler.Selection).Any();
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<Titler.TitleObject> layers = titler.Leaves(titler.Selection).ToList();
            double x = Math.Max(1, _pixels) / (double)titler.GetSceneWidth(), y = Math.Max(1, _pixels) / (double)titler.GetSceneHeight();
            TitleObjectCommands.Shift(layers, _direction == MoveDirection.Left ? -x : _direction == MoveDirection.Right ? x : 0,
                _direction == MoveDirection.Up ? y : _direction == MoveDirection.Down ? -y : 0);
            return layers.Select(l => Titler.Info(TitlerNotificationTypes.ParameterChange, l.Id, "Position")).ToList();
        }
    }

    /// <summary>
    /// Lines the objects (or the selected ones) up on a side or the middle of the room they
    /// take together.
    /// </summary>
    [Serializable]
    public class AlignObjectsTitleCommand : TitleCommandBase, IAlignObjectsTitleCommand
    {
        private IList<int> _ids;
        private AlignTypes _align;

        public override Type CommandType { get { return typeof(IAlignObjectsTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public AlignTypes AlignType { set { _align = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return ObjectsOrSelection(titler, _ids).Count > 1;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            IList<int> ids = ObjectsOrSelection(titler, _ids);
            double[] all = TitleObjectCommands.Bounds(titler.Leaves(ids));
            foreach (int id in ids)
            {
                List<Titler.TitleObject> layers = titler.Leaves(new[] { id }).ToList();
                double[] box = TitleObjectCommands.Bounds(layers);
                double dx = _align == AlignTypes.Left ? all[0] - box[0] : _align == AlignTypes.Right ? all[2] - box[2]
                    : _align == AlignTypes.Center ? (all[0] + all[2] - box[0] - box[2]) / 2 : 0;
                double dy = _align == AlignTypes.Bottom ? all[1] - box[1] : _align == AlignTypes.Top ? all[3] - box[3]
                    : _align == AlignTypes.Middle ? (all[1] + all[3] - box[1] - box[3]) / 2 : 0;
                TitleObjectCommands.Shift(layers, dx, dy);
            }
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.ParameterChange, id, "Position")).ToList();
        }
    }

    /// <summary>
    /// Spaces the objects (or the selected ones) evenly across or down: the outer ones stay, the
    /// middles of the others come at equal distances between them.
    /// </summary>
    [Serializable]
    public class SpaceObjectsTitleCommand : TitleCommandBase, ISpaceObjectsTitleCommand
    {
        private IList<int> _ids;
        private csGeometryAxes _axes;

        public override Type CommandType { get { return typeof(ISpaceObjectsTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public csGeometryAxes Direction { set { _axes = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return ObjectsOrSelection(titler, _ids).Count > 2 && (_axes & (csGeometryAxes.csGeometryAxis_X | csGeometryAxes.csGeometryAxis_Y)) != 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            IList<int> ids = ObjectsOrSelection(titler, _ids);
            for (int axis = 0; axis < 2; axis++)
            {
                if ((_axes & (axis == 0 ? csGeometryAxes.csGeometryAxis_X : csGeometryAxes.csGeometryAxis_Y)) == 0)
                    continue;
                var objects = ids.Select(id => new { Layers = titler.Leaves(new[] { id }).ToList() })
                    .Select(o => new { o.Layers, Box = TitleObjectCommands.Bounds(o.Layers) })
                    .Select(o => new { o.Layers, Middle = (o.Box[axis] + o.Box[axis + 2]) / 2 }).OrderBy(o => o.Middle).ToList();
                double first = objects[0].Middle, step = (objects[objects.Count - 1].Middle - first) / (objects.Count - 1);
                for (int i = 1; i < objects.Count - 1; i++)
                {
                    double shift = first + i * step - objects[i].Middle;
                    TitleObjectCommands.Shift(objects[i].Layers, axis == 0 ? shift : 0, axis == 1 ? shift : 0);
                }
            }
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.ParameterChange, id, "Position")).ToList();
        }
    }

    /// <summary>
    /// Puts the objects (or the selected ones) together at a side or corner of the scene (the one
    /// the handle stands for) or in its middle.
    /// </summary>
    [Serializable]
    public class PositionObjectsTitleCommand : TitleCommandBase, IPositionObjectsTitleCommand
    {
        private IList<int> _ids;
        private HandleTypes _position;

        public override Type CommandType { get { return typeof(IPositionObjectsTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public HandleTypes Position { set { _position = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.Leaves(ObjectsOrSelection(titler, _ids)).Any();
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            IList<int> ids = ObjectsOrSelection(titler, _ids);
            List<Titler.TitleObject> layers = titler.Leaves(ids).ToList();
            double[] box = TitleObjectCommands.Bounds(layers);
            int[] sides = TitleObjectCommands.Sides(_position);
            double dx = sides[0] < 0 ? -0.5 - box[0] : sides[0] > 0 ? 0.5 - box[2] : -(box[0] + box[2]) / 2;
            double dy = sides[1] < 0 ? -0.5 - box[1] : sides[1] > 0 ? 0.5 - box[3] : -(box[1] + box[3]) / 2;
            TitleObjectCommands.Shift(layers, dx, dy);
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.ParameterChange, id, "Position")).ToList();
        }
    }

    #endregion

    #region Selection and groups

    /// <summary>
    /// Selects the layers in a region of the scene (from its top left corner, y down), or at a
    /// point when it has no size; with toggle, they go into or out of the selection instead.
    /// </summary>
    [Serializable]
    public class SelectRegionTitleCommand : TitleCommandBase, ISelectRegionTitleCommand
    {
        private double _left;
        private double _top;
        private double _width;
        private double _height;
        private bool _toggle;

        public override Type CommandType { get { return typeof(ISelectRegionTitleCommand); } }

        public double Left { set { _left = value; } }
        public double Top { set { _top = value; } }
        public double Width { set { _width = value; } }
        public double Height { set { _height = value; } }
        public bool Toggle { set { _toggle = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return true;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<int> hits;
            if (_width == 0 && _height == 0)
            {
                int hit = titler.GetObject(_left, _top);
                hits = hit == -1 ? new List<int>() : new List<int> { hit };
            }
            else
            {
                double left = Math.Min(_left, _left + _width), right = Math.Max(_left, _left + _width);
                double bottom = Math.Min(-_top, -_top - _height), top = Math.Max(-_top, -_top - _height);
                hits = titler.GetTopLevelLayers().Where(id => titler.IsObjectVisible(id) && titler.Leaves(new[] { id }).Any()).Where(id =>
                {
                    double[] box = TitleObjectCommands.Bounds(titler.Leaves(new[] { id }));
                    return box[0] >= left && box[2] <= right && box[1] >= bottom && box[3] <= top;
                }).ToList();
            }
            if (_toggle)
                hits = titler.Selection.Except(hits).Concat(hits.Where(id => !titler.Selection.Contains(id))).ToList();
            titler.SetSelection(hits);
            return new[] { Titler.Info(titler.Selection.Count > 0 ? TitlerNotificationTypes.SelectSet : TitlerNotificationTypes.SelectClear, 0) };
        }
    }

    /// <summary>
    /// Takes the layers out of the selected groups, where each group was, and deletes the
    /// groups; the layers can come selected.
    /// </summary>
    [Serializable]
    public class UngroupObjectsTitleCommand : TitleCommandBase, IUngroupObjectsTitleCommand
    {
        private bool _select;

        public override Type CommandType { get { return typeof(IUngroupObjectsTitleCommand); } }

        public bool SelectUngroupedObjects { set { _select = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.Selection.Any(id => titler.GetObjectType(id) == TitlerObjectTypes.Group);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<int> groups = titler.Selection.Where(id => titler.GetObjectType(id) == TitlerObjectTypes.Group).ToList();
            List<int> released = new List<int>();
            List<TitleChangedInfo> changes = new List<TitleChangedInfo>();
            foreach (int id in groups)
            {
                Titler.TitleObject group = titler[id];
                List<int> siblings = titler[group.ParentId].Children;
                int index = siblings.IndexOf(id);
                released.AddRange(group.Children);
                titler.MoveObjects(group.Children.ToList(), group.ParentId, index == 0 ? 0 : siblings[index - 1]);
                titler.RemoveObject(id);
                changes.Add(Titler.Info(TitlerNotificationTypes.ObjectDeleted, id));
                changes.Add(Titler.Info(TitlerNotificationTypes.ConnectionChanged, group.ParentId, "layers"));
            }
            if (_select)
                titler.SetSelection(released);
            changes.Add(Titler.Info(titler.Selection.Count > 0 ? TitlerNotificationTypes.SelectSet : TitlerNotificationTypes.SelectClear, 0));
            return changes;
        }
    }

    /// <summary>
    /// Takes the selected layers of a group back to their group as a whole: the group can come
    /// selected in their place.
    /// </summary>
    [Serializable]
    public class RegroupObjectsTitleCommand : TitleCommandBase, IRegroupObjectsTitleCommand
    {
        private bool _select;

        public override Type CommandType { get { return typeof(IRegroupObjectsTitleCommand); } }

        public bool SelectGroupObject { set { _select = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.CanRegroup();
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            int group = titler.GetParent(titler.Selection[0]);
            titler.SetSelection(_select ? new[] { group } : new int[0]);
            return new[] { Titler.Info(_select ? TitlerNotificationTypes.SelectSet : TitlerNotificationTypes.SelectClear, group) };
        }
    }

    #endregion

    #region New layers

    /// <summary>
    /// Makes a shape layer (place and size in scene units) with a look, and selects it.
    /// </summary>
    [Serializable]
    public class CreateShapeLayerTitleCommand : TitleCommandBase, ICreateShapeLayerTitleCommand
    {
        private ShapeTypes _shape;
        private string _name;
        private int _lookId = -1;
        private int _x;
        private int _y;
        private int _width = 1;
        private int _height = 1;

        public override Type CommandType { get { return typeof(ICreateShapeLayerTitleCommand); } }

        public ShapeTypes ShapeType { set { _shape = value; } }
        public string LayerName { set { _name = value; } }
        public Int32 LookId { set { _lookId = value; } }
        public Int32 PositionX { set { _x = value; } }
        public Int32 PositionY { set { _y = value; } }
        public Int32 Width { set { _width = value; } }
        public Int32 Height { set { _height = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _width > 0 && _height > 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            Titler.TitleObject layer = titler.NewObject(TitlerObjectTypes.Shape, _name ?? _shape.ToString(), titler.GetScene());
            layer.X = _x;
            layer.Y = _y;
            layer.Width = _width;
            layer.Height = _height;
            layer.Values["Shape"] = _shape;
            layer.LookId = LookOrDefault(titler, _lookId);
            return Created(titler, new[] { layer.Id });
        }
    }

    /// <summary>
    /// Makes a media layer of each picture or video file, and selects them.
    /// </summary>
    [Serializable]
    public class CreateMediaLayersTitleCommand : TitleCommandBase, ICreateMediaLayersTitleCommand
    {
        private List<IMediaLayerParameters> _layers;

        public override Type CommandType { get { return typeof(ICreateMediaLayersTitleCommand); } }

        public List<IMediaLayerParameters> MediaLayersParameters { set { _layers = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _layers != null && _layers.Count > 0 && _layers.All(l => !string.IsNullOrEmpty(l.MediaFileName));
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<int> ids = new List<int>();
            foreach (IMediaLayerParameters parameters in _layers)
            {
                Titler.TitleObject layer = titler.NewObject(TitlerObjectTypes.Media, Path.GetFileNameWithoutExtension(parameters.MediaFileName), titler.GetScene());
                layer.X = parameters.PositionX;
                layer.Y = parameters.PositionY;
                layer.Width = parameters.Width;
                layer.Height = parameters.Height;
                layer.Values["Media"] = parameters.MediaFileName;
                layer.LookId = titler.CreateDefaultLook();
                ids.Add(layer.Id);
            }
            return Created(titler, ids);
        }
    }

    /// <summary>
    /// Makes a shape layer for each library picture or video, filled with it (the face of its
    /// look), one a little below and right of the other, and selects them.
    /// </summary>
    [Serializable]
    public class CreateShapeLayersWithMediaTitleCommand : TitleCommandBase, ICreateShapeLayersWithMediaTitleCommand
    {
        private ShapeTypes _shape;
        private string _name;
        private double _x;
        private double _y;
        private readonly List<object> _media = new List<object>();

        public override Type CommandType { get { return typeof(ICreateShapeLayersWithMediaTitleCommand); } }

        public ShapeTypes ShapeType { set { _shape = value; } }
        public string LayerName { set { _name = value; } }
        public double PositionX { set { _x = value; } }
        public double PositionY { set { _y = value; } }
        public List<IShapeLayerMediaParameters> ShapeLayersMediaParameters { set { } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _media.Add(info);
            return true;
        }

        public bool AddInsertInfo(SceneInsertInfo info)
        {
            _media.Add(info);
            return true;
        }

        protected override bool CanEdit(Titler titler)
        {
            return _media.Count > 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < _media.Count; i++)
            {
                Titler.TitleObject layer = titler.NewObject(TitlerObjectTypes.Shape, _name ?? _shape.ToString(), titler.GetScene());
                layer.X = _x + 0.02 * i;
                layer.Y = _y - 0.02 * i;
                layer.Width = 0.1;
                layer.Height = 0.1;
                layer.Values["Shape"] = _shape;
                layer.LookId = titler.CreateDefaultLook();
                TitleObjectCommands.SetFill(titler[titler.GetLookDetail(layer.LookId, 0)], TitleObjectCommands.Media(_media[i], null));
                ids.Add(layer.Id);
            }
            return Created(titler, ids);
        }
    }

    /// <summary>
    /// Makes a disc menu button layer of a library button at a point of the scene (in its
    /// pixels from the top left corner), and selects it.
    /// </summary>
    [Serializable]
    public class CreateDVDButtonLayersTitleCommand : TitleCommandBase, ICreateDVDButtonLayersTitleCommand
    {
        private int _x;
        private int _y;
        private RecordInsertInfo _button;

        public override Type CommandType { get { return typeof(ICreateDVDButtonLayersTitleCommand); } }

        public Int32 PositionX { set { _x = value; } }
        public Int32 PositionY { set { _y = value; } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _button = info;
            return info != null;
        }

        protected override bool CanEdit(Titler titler)
        {
            return _button != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            Titler.TitleObject layer = titler.NewObject(TitlerObjectTypes.Shape, TitleObjectCommands.RecordName(_button.RecordGuid), titler.GetScene());
            layer.X = _x / (double)titler.GetSceneWidth() - 0.5;
            layer.Y = 0.5 - _y / (double)titler.GetSceneHeight();
            layer.Width = 0.2;
            layer.Height = 0.15;
            layer.ButtonType = DVDButtonType.Normal;
            layer.LookId = titler.CreateDefaultLook();
            return Created(titler, new[] { layer.Id }).Concat(new[] { Titler.Info(TitlerNotificationTypes.DVDButtonChanged, layer.Id) }).ToList();
        }
    }

    /// <summary>
    /// Pastes the layers of the titler's clipboard text (Titler.CopySelectedObjects) a little
    /// below and right of where they were, and selects them.
    /// </summary>
    [Serializable]
    public class PasteXMLDataTitleCommand : TitleCommandBase, IPasteXMLDataTitleCommand
    {
        private string _data;

        public override Type CommandType { get { return typeof(IPasteXMLDataTitleCommand); } }

        public string XMLData { set { _data = value; } }

        private List<string[]> Layers()
        {
            List<string[]> layers = (_data ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToList();
            TitlerObjectTypes type;
            double number;
            bool valid = layers.All(l => l.Length == 9 && Enum.TryParse(l[0], out type)
                && l.Skip(3).All(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out number)));
            return valid ? layers : new List<string[]>();
        }

        protected override bool CanEdit(Titler titler)
        {
            return Layers().Count > 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<int> ids = new List<int>();
            foreach (string[] line in Layers().AsEnumerable().Reverse())
            {
                double[] n = line.Skip(3).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                Titler.TitleObject layer = titler.NewObject((TitlerObjectTypes)Enum.Parse(typeof(TitlerObjectTypes), line[0]), Uri.UnescapeDataString(line[1]), titler.GetScene());
                layer.Text = line[2].Length > 0 ? Uri.UnescapeDataString(line[2]) : null;
                if (layer.Type == TitlerObjectTypes.Text)
                    layer.Font = new Titler.Font { FontFamily = "Arial", PointsHeight = 48 };
                layer.X = n[0] + 0.02;
                layer.Y = n[1] - 0.02;
                layer.Width = n[2];
                layer.Height = n[3];
                layer.Rotation = n[4];
                layer.LookId = LookOrDefault(titler, (int)n[5]);
                ids.Insert(0, layer.Id);
            }
            return Created(titler, ids);
        }
    }

    #endregion

    #region The text being edited

    /// <summary>
    /// Moves the cursor of the text being edited, selecting what it passes over when asked.
    /// </summary>
    [Serializable]
    public class MoveTextLayerCursorTitleCommand : TitleCommandBase, IMoveTextLayerCursorTitleCommand
    {
        private CursorMoveTypes _move;
        private bool _select;

        public override Type CommandType { get { return typeof(IMoveTextLayerCursorTitleCommand); } }

        public CursorMoveTypes CursorMoveType { set { _move = value; } }
        public bool DoSelect { set { _select = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.EditLayer != 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.MoveCursor(_move, _select);
            return new[] { Titler.Info(TitlerNotificationTypes.SelectClear, titler.EditLayer, "input") };
        }
    }

    [Serializable]
    public class SelectTextLayerWordTitleCommand : TitleCommandBase, ISelectTextLayerWordTitleCommand
    {
        public override Type CommandType { get { return typeof(ISelectTextLayerWordTitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.EditLayer != 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            // The titler tells its listeners itself.
            titler.TextLayer_SelectWord();
            return new TitleChangedInfo[0];
        }
    }

    [Serializable]
    public class SelectTextLayerLineTitleCommand : TitleCommandBase, ISelectTextLayerLineTitleCommand
    {
        public override Type CommandType { get { return typeof(ISelectTextLayerLineTitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.EditLayer != 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.TextLayer_SelectLine();
            return new TitleChangedInfo[0];
        }
    }

    /// <summary>
    /// Makes what was typed into the text being edited since its editing began (or was last
    /// committed) one step that undo takes back.
    /// </summary>
    [Serializable]
    public class EditTextLayerTextTitleCommand : TitleCommandBase, IEditTextLayerTextTitleCommand
    {
        public override Type CommandType { get { return typeof(IEditTextLayerTextTitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.EditLayer != 0 && titler.TextLayer_GetText() != titler.EditStartText;
        }

        protected override Titler.State Before(Titler titler, Titler.State state)
        {
            Titler.TitleObject layer = state.Objects[titler.EditLayer];
            layer.Text = titler.EditStartText;
            state.Cursor = state.SelectStart = layer.Text.Length;
            state.SelectCount = 0;
            return state;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.EditStartText = titler.TextLayer_GetText();
            return new[] { Titler.Info(TitlerNotificationTypes.TextChange, titler.EditLayer) };
        }
    }

    #endregion

    #region Looks, details and motions

    /// <summary>
    /// Gives the objects (or the selected ones) that take looks a new look of the library look (its
    /// operator), named as the effect manager names that operator.
    /// </summary>
    [Serializable]
    public class ApplyLookTitleCommand : TitleCommandBase, IApplyLookTitleCommand
    {
        private IList<int> _ids;

        public override Type CommandType { get { return typeof(IApplyLookTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public OperatorId Operator { set { _operator = value; } }
        private OperatorId _operator;

        protected override bool CanEdit(Titler titler)
        {
            return ObjectsOrSelection(titler, _ids).Any(titler.DoesObjectAcceptLooks);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            int look = titler.CreateDefaultLook();
            IEffectManager effects = PublicInterface.Get<IEffectManager>();
            IOperatorTypeDescription description = effects == null ? null : effects.GetOperatorTypeDescription(_operator);
            if (description != null && !string.IsNullOrEmpty(description.name))
                titler[look].Name = description.name;
            List<int> ids = ObjectsOrSelection(titler, _ids).Where(titler.DoesObjectAcceptLooks).ToList();
            foreach (int id in ids)
                titler[id].LookId = look;
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.LookCurrent, id)).ToList();
        }
    }

    /// <summary>
    /// Gives the layers a motion of the library, by its name.
    /// </summary>
    [Serializable]
    public class AddMotionTitleCommand : TitleCommandBase, IAddMotionTitleCommand
    {
        private IList<int> _ids;
        private string _name;

        public override Type CommandType { get { return typeof(IAddMotionTitleCommand); } }

        public IList<Int32> ObjectIds { set { _ids = value == null ? null : new List<int>(value); } }
        public OperatorId Operator { set { } }
        public string MotionName { set { _name = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _name != null && ObjectsOrSelection(titler, _ids).Any(titler.IsObjectLayerType);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<int> ids = ObjectsOrSelection(titler, _ids).Where(titler.IsObjectLayerType).ToList();
            foreach (int id in ids)
                titler[id].Values["Motion"] = _name;
            return ids.Select(id => Titler.Info(TitlerNotificationTypes.AddMotion, id, _name)).ToList();
        }
    }

    /// <summary>
    /// Adds a detail of the type in front of the others of the selection's look.
    /// </summary>
    [Serializable]
    public class AddDetailTitleCommand : TitleCommandBase, IAddDetailTitleCommand
    {
        private DetailTypes _type;

        public override Type CommandType { get { return typeof(IAddDetailTitleCommand); } }

        public DetailTypes DetailType { set { _type = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.CalculateCurrentLook() != -1;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            int look = titler.CalculateCurrentLook();
            Titler.TitleObject detail = titler.NewDetail(look, _type);
            return new[] { TitleObjectCommands.Info(TitlerNotificationTypes.DetailAdded, look, detail.Id, -1) };
        }
    }

    /// <summary>
    /// Deletes a detail of a look; a look keeps its last detail.
    /// </summary>
    [Serializable]
    public class DeleteDetailTitleCommand : TitleCommandBase, IDeleteDetailTitleCommand
    {
        private int _id;

        public override Type CommandType { get { return typeof(IDeleteDetailTitleCommand); } }

        public Int32 DetailId { set { _id = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetObjectType(_id) == TitlerObjectTypes.Detail && titler.GetLookDetailCount(titler.GetParent(_id)) > 1;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.RemoveObject(_id);
            return new[] { Titler.Info(TitlerNotificationTypes.ObjectDeleted, _id) };
        }
    }

    /// <summary>
    /// Moves a detail of a look right behind another (or in front of all, -1).
    /// </summary>
    [Serializable]
    public class ReorderDetailTitleCommand : TitleCommandBase, IReorderDetailTitleCommand
    {
        private int _id;
        private int _lookId;
        private int _afterId;

        public override Type CommandType { get { return typeof(IReorderDetailTitleCommand); } }

        public Int32 DetailId { set { _id = value; } }
        public Int32 LookId { set { _lookId = value; } }
        public Int32 InsertAfterDetailId { set { _afterId = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetObjectType(_id) == TitlerObjectTypes.Detail && titler.GetParent(_id) == _lookId && _afterId != _id
                && (_afterId == -1 || titler.GetParent(_afterId) == _lookId);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.MoveObjects(new[] { _id }, _lookId, _afterId == -1 ? 0 : _afterId);
            return new[] { TitleObjectCommands.Info(TitlerNotificationTypes.DetailOrderChanged, _id, _lookId, _afterId) };
        }
    }

    /// <summary>
    /// Writes a look to a file: its name, then a line for each detail with its name, whether it
    /// shows, and its number parameters.
    /// </summary>
    [Serializable]
    public class SaveLookTitleCommand : TitleCommandBase, ISaveLookTitleCommand
    {
        private int _lookId;
        private string _file;

        public override Type CommandType { get { return typeof(ISaveLookTitleCommand); } }

        public Int32 LookId { set { _lookId = value; } }
        public string FileName { set { _file = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetLookDetailCount(_lookId) > 0 && !string.IsNullOrEmpty(_file);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            File.WriteAllLines(_file, new[] { titler.GetObjectName(_lookId) }.Concat(titler.GetLookDetails(_lookId).Select(d => string.Join("\t",
                new[] { d.Name, d.IsVisible.ToString() }.Concat(d.ParameterValues.OfType<IDoubleParameterValue>()
                    .Select(p => p.Name + "=" + p.Value.ToString(CultureInfo.InvariantCulture)))))));
            return new TitleChangedInfo[0];
        }
    }

    /// <summary>
    /// What the commands that set a parameter of an object by its name share: "Name" renames the
    /// object, other parameters are kept with it.
    /// </summary>
    [Serializable]
    public abstract class ParameterTitleCommandBase<T> : TitleCommandBase
    {
        private int _id;
        private string _name;
        private T _value;
        private bool _sceneChange;

        public Int32 ObjectId { set { _id = value; } }
        public string ParameterName { set { _name = value; } }
        public T ParameterValue { set { _value = value; } }
        public bool ForceSceneChange { set { _sceneChange = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler[_id] != null && !string.IsNullOrEmpty(_name) && (_name != "Name" || _value is string);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            if (_name == "Name")
                titler[_id].Name = _value as string;
            else
                titler[_id].Values[_name] = _value;
            TitleChangedInfo change = Titler.Info(_name == "PositionZ" ? TitlerNotificationTypes.TextDepthChanged : TitlerNotificationTypes.ParameterChange, _id, _name);
            return _sceneChange ? new[] { change, Titler.Info(TitlerNotificationTypes.SceneChange, _id) } : new[] { change };
        }
    }

    [Serializable]
    public class SetParameterTitleCommand : ParameterTitleCommandBase<string>, ISetParameterTitleCommand
    {
        public override Type CommandType { get { return typeof(ISetParameterTitleCommand); } }
    }

    [Serializable]
    public class SetBoolParameterSceneCommand : ParameterTitleCommandBase<bool>, ISetBoolParameterSceneCommand
    {
        public override Type CommandType { get { return typeof(ISetBoolParameterSceneCommand); } }
    }

    [Serializable]
    public class SetDoubleParameterSceneCommand : ParameterTitleCommandBase<double>, ISetDoubleParameterSceneCommand
    {
        public override Type CommandType { get { return typeof(ISetDoubleParameterSceneCommand); } }
    }

    /// <summary>
    /// Sets a number parameter of a detail of a look, within its range.
    /// </summary>
    [Serializable]
    public class UpdateDoubleDetailTitleCommand : TitleCommandBase, IUpdateDoubleDetailTitleCommand
    {
        private int _id;
        private string _name;
        private double _value;

        public override Type CommandType { get { return typeof(IUpdateDoubleDetailTitleCommand); } }

        public Int32 DetailId { set { _id = value; } }
        public string ParameterName { set { _name = value; } }
        public double ParameterValue { set { _value = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetObjectType(_id) == TitlerObjectTypes.Detail && !string.IsNullOrEmpty(_name);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<IParameterValue> parameters = titler[_id].Parameters;
            IDoubleParameterValue old = parameters.OfType<IDoubleParameterValue>().FirstOrDefault(p => p.Name == _name);
            Titler.DoubleValue value = new Titler.DoubleValue { Name = _name, Min = old == null ? 0 : old.Min, Max = old == null ? 1 : old.Max, Step = old == null ? 0.01 : old.Step };
            value.Value = value.Max > value.Min ? Math.Max(value.Min, Math.Min(value.Max, _value)) : _value;
            if (old == null)
                parameters.Add(value);
            else
                parameters[parameters.IndexOf(old)] = value;
            return new[] { Titler.Info(TitlerNotificationTypes.ParameterChange, _id, _name) };
        }
    }

    [Serializable]
    public class UpdateFillColorDetailTitleCommand : TitleCommandBase, IUpdateFillColorDetailTitleCommand
    {
        private int _id;
        private ISolidColorBrushParameterValue _color;

        public override Type CommandType { get { return typeof(IUpdateFillColorDetailTitleCommand); } }

        public Int32 DetailId { set { _id = value; } }
        public ISolidColorBrushParameterValue Color { set { _color = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetObjectType(_id) == TitlerObjectTypes.Detail && _color != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            return new[] { TitleObjectCommands.SetFill(titler[_id], _color) };
        }
    }

    [Serializable]
    public class UpdateFillGradientDetailTitleCommand : TitleCommandBase, IUpdateFillGradientDetailTitleCommand
    {
        private int _id;
        private ILinearGradientBrushParameterValue _gradient;

        public override Type CommandType { get { return typeof(IUpdateFillGradientDetailTitleCommand); } }

        public Int32 DetailId { set { _id = value; } }
        public ILinearGradientBrushParameterValue Gradient { set { _gradient = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetObjectType(_id) == TitlerObjectTypes.Detail && _gradient != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            return new[] { TitleObjectCommands.SetFill(titler[_id], _gradient) };
        }
    }

    /// <summary>
    /// Fills a detail of a look with a library picture or video.
    /// </summary>
    [Serializable]
    public class UpdateFillImageDetailTitleCommand : TitleCommandBase, IUpdateFillImageDetailTitleCommand
    {
        private int _id;
        private IImageParameterValue _image;
        private object _media;

        public override Type CommandType { get { return typeof(IUpdateFillImageDetailTitleCommand); } }

        public Int32 DetailId { set { _id = value; } }
        public IImageParameterValue Image { set { _image = value; } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _media = info;
            return info != null;
        }

        public bool AddInsertInfo(SceneInsertInfo info)
        {
            _media = info;
            return info != null;
        }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetObjectType(_id) == TitlerObjectTypes.Detail && _media != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            Titler.ImageValue fill = TitleObjectCommands.Media(_media, null);
            if (_image != null)
                fill.FillSpreadType = _image.FillSpreadType;
            return new[] { TitleObjectCommands.SetFill(titler[_id], fill) };
        }
    }

    /// <summary>
    /// Fills the face of an object's look (a new look when it has none) with a picture or
    /// video.
    /// </summary>
    [Serializable]
    public class ApplyImageToFaceDetailTitleCommand : TitleCommandBase, IApplyImageToFaceDetailTitleCommand
    {
        private int _id;
        private string _path;
        private object _media;

        public override Type CommandType { get { return typeof(IApplyImageToFaceDetailTitleCommand); } }

        public Int32 ObjectId { set { _id = value; } }
        public string MediaPath { set { _path = value; } }
        public Int32 PixelWidth { set { } }
        public Int32 PixelHeight { set { } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _media = info;
            return info != null;
        }

        public bool AddInsertInfo(SceneInsertInfo info)
        {
            _media = info;
            return info != null;
        }

        protected override bool CanEdit(Titler titler)
        {
            return titler.DoesObjectAcceptLooks(_id) && (_media != null || !string.IsNullOrEmpty(_path));
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            Titler.TitleObject layer = titler[_id];
            layer.LookId = LookOrDefault(titler, layer.LookId);
            IList<ILookDetail> details = titler.GetLookDetails(layer.LookId);
            ILookDetail face = details.FirstOrDefault(d => d.Name.IndexOf("Face", StringComparison.InvariantCultureIgnoreCase) >= 0) ?? details[0];
            return new[]
            {
                TitleObjectCommands.SetFill(titler[face.ID], TitleObjectCommands.Media(_media, Path.GetFileNameWithoutExtension(_path))),
                Titler.Info(TitlerNotificationTypes.LookCurrent, _id)
            };
        }
    }

    /// <summary>
    /// Sets where a detail's video fill begins.
    /// </summary>
    [Serializable]
    public class SetFillVideoMarkInTitleCommand : TitleCommandBase, ISetFillVideoMarkInTitleCommand
    {
        private int _id;
        private double _markIn;

        public override Type CommandType { get { return typeof(ISetFillVideoMarkInTitleCommand); } }

        public Int32 DetailId { set { _id = value; } }
        public double MarkIn { set { _markIn = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetObjectType(_id) == TitlerObjectTypes.Detail && _markIn >= 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler[_id].Values["MarkIn"] = _markIn;
            return new[] { Titler.Info(TitlerNotificationTypes.ParameterChange, _id, "MarkIn") };
        }
    }

    #endregion

    #region Background and scene

    /// <summary>
    /// What the background commands share: they change the scene's background settings.
    /// </summary>
    [Serializable]
    public abstract class BackgroundTitleCommandBase : TitleCommandBase
    {
        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            TitlerNotificationTypes change = Change(titler.Scene);
            return new[] { Titler.Info(change, titler.GetScene()) };
        }

        /// <summary>
        /// Makes the change on the scene; returns what the titler's listeners are told.
        /// </summary>
        protected abstract TitlerNotificationTypes Change(Titler.TitleObject scene);
    }

    [Serializable]
    public class DeleteBackgroundTitleCommand : BackgroundTitleCommandBase, IDeleteBackgroundTitleCommand
    {
        public override Type CommandType { get { return typeof(IDeleteBackgroundTitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetBackgroundType() != BackgroundType.None;
        }

        protected override TitlerNotificationTypes Change(Titler.TitleObject scene)
        {
            foreach (string name in new[] { "Background", "BackgroundType", "BackgroundId" })
                scene.Values.Remove(name);
            return TitlerNotificationTypes.BackgroundChange;
        }
    }

    [Serializable]
    public class RemoveBackgroundAudioTitleCommand : BackgroundTitleCommandBase, IRemoveBackgroundAudioTitleCommand
    {
        public override Type CommandType { get { return typeof(IRemoveBackgroundAudioTitleCommand); } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetBackgroundAudioID() != -1;
        }

        protected override TitlerNotificationTypes Change(Titler.TitleObject scene)
        {
            scene.Values.Remove("BackgroundAudio");
            scene.Values.Remove("BackgroundAudioFade");
            return TitlerNotificationTypes.BackgroundAudioChanged;
        }
    }

    /// <summary>
    /// Gives the title a library audio (or an edited clip) as its background audio.
    /// </summary>
    [Serializable]
    public class SetBackgroundAudioTitleCommand : TitleCommandBase, ISetBackgroundAudioTitleCommand
    {
        private object _audio;

        public override Type CommandType { get { return typeof(ISetBackgroundAudioTitleCommand); } }

        public double StartTime { set { } }
        public double EndTime { set { } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _audio = info;
            return info != null;
        }

        public bool AddInsertInfo(IDInsertInfo info)
        {
            _audio = info;
            return info != null;
        }

        public bool AddInsertInfo(SceneInsertInfo info)
        {
            _audio = info;
            return info != null;
        }

        protected override bool CanEdit(Titler titler)
        {
            return _audio != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.Scene.Values["BackgroundAudio"] = titler.NewId();
            return new[] { Titler.Info(TitlerNotificationTypes.BackgroundAudioChanged, titler.GetScene()) };
        }
    }

    /// <summary>
    /// Sets the fade of the background audio (as a part of twice the longest fade).
    /// </summary>
    [Serializable]
    public class SetBackgroundAudioFadeDurationTitleCommand : BackgroundTitleCommandBase, ISetBackgroundAudioFadeDurationTitleCommand
    {
        private double _duration;

        public override Type CommandType { get { return typeof(ISetBackgroundAudioFadeDurationTitleCommand); } }

        public double Duration { set { _duration = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetBackgroundAudioID() != -1 && _duration >= 0 && _duration <= 0.5;
        }

        protected override TitlerNotificationTypes Change(Titler.TitleObject scene)
        {
            scene.Values["BackgroundAudioFade"] = _duration;
            return TitlerNotificationTypes.BackgroundAudioChanged;
        }
    }

    /// <summary>
    /// Gives the title a library picture or video as its background.
    /// </summary>
    [Serializable]
    public class SetBackgroundWithMediaTitleCommand : TitleCommandBase, ISetBackgroundWithMediaTitleCommand
    {
        private object _media;
        private double _opacity = 1;

        public override Type CommandType { get { return typeof(ISetBackgroundWithMediaTitleCommand); } }

        public string MediaPath { set { } }
        public Int32 PixelWidth { set { } }
        public Int32 PixelHeight { set { } }
        public double Opacity { set { _opacity = value; } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _media = info;
            return info != null;
        }

        public bool AddInsertInfo(SceneInsertInfo info)
        {
            _media = info;
            return info != null;
        }

        protected override bool CanEdit(Titler titler)
        {
            return _media != null && _opacity >= 0 && _opacity <= 1;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            Titler.ImageValue media = TitleObjectCommands.Media(_media, null);
            titler.Scene.Values["BackgroundOpacity"] = _opacity;
            return new[] { TitleObjectCommands.SetBackground(titler, media.Type == ParameterTypes.Video ? BackgroundType.Video : BackgroundType.Image, media) };
        }
    }

    [Serializable]
    public class SetBackgroundFitModeTitleCommand : BackgroundTitleCommandBase, ISetBackgroundFitModeTitleCommand
    {
        private BackgroundFitModeTypes _mode;

        public override Type CommandType { get { return typeof(ISetBackgroundFitModeTitleCommand); } }

        public BackgroundFitModeTypes BackgroundFitModeType { set { _mode = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetBackgroundType() != BackgroundType.None;
        }

        protected override TitlerNotificationTypes Change(Titler.TitleObject scene)
        {
            scene.Values["BackgroundFitMode"] = _mode;
            return TitlerNotificationTypes.BackgroundChange;
        }
    }

    [Serializable]
    public class SetBackgroundLumaKeyerTitleCommand : BackgroundTitleCommandBase, ISetBackgroundLumaKeyerTitleCommand
    {
        private bool _use;

        public override Type CommandType { get { return typeof(ISetBackgroundLumaKeyerTitleCommand); } }

        public bool UseLumaKeyer { set { _use = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return titler.GetBackgroundType() != BackgroundType.None;
        }

        protected override TitlerNotificationTypes Change(Titler.TitleObject scene)
        {
            scene.Values["BackgroundLumaKeyer"] = _use;
            return TitlerNotificationTypes.BackgroundChange;
        }
    }

    [Serializable]
    public class SetBackgroundOpacityTitleCommand : BackgroundTitleCommandBase, ISetBackgroundOpacityTitleCommand
    {
        private double _opacity;

        public override Type CommandType { get { return typeof(ISetBackgroundOpacityTitleCommand); } }

        public double Opacity { set { _opacity = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _opacity >= 0 && _opacity <= 1;
        }

        protected override TitlerNotificationTypes Change(Titler.TitleObject scene)
        {
            scene.Values["BackgroundOpacity"] = _opacity;
            return TitlerNotificationTypes.BackgroundChange;
        }
    }

    [Serializable]
    public class SetBackgroundWithColorTitleCommand : TitleCommandBase, ISetBackgroundWithColorTitleCommand
    {
        private ISolidColorBrushParameterValue _color;

        public override Type CommandType { get { return typeof(ISetBackgroundWithColorTitleCommand); } }

        public ISolidColorBrushParameterValue Color { set { _color = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _color != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            return new[] { TitleObjectCommands.SetBackground(titler, BackgroundType.SolidColor, _color) };
        }
    }

    [Serializable]
    public class SetBackgroundWithGradientTitleCommand : TitleCommandBase, ISetBackgroundWithGradientTitleCommand
    {
        private ILinearGradientBrushParameterValue _gradient;

        public override Type CommandType { get { return typeof(ISetBackgroundWithGradientTitleCommand); } }

        public ILinearGradientBrushParameterValue Gradient { set { _gradient = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _gradient != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            return new[] { TitleObjectCommands.SetBackground(titler, BackgroundType.LinearGradient, _gradient) };
        }
    }

    /// <summary>
    /// Sets how long the title lasts, in seconds.
    /// </summary>
    [Serializable]
    public class SetDurationTitleCommand : BackgroundTitleCommandBase, ISetDurationTitleCommand
    {
        private double _duration;

        public override Type CommandType { get { return typeof(ISetDurationTitleCommand); } }

        public double Duration { set { _duration = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _duration > 0;
        }

        protected override TitlerNotificationTypes Change(Titler.TitleObject scene)
        {
            scene.Values["Duration"] = _duration;
            return TitlerNotificationTypes.ObjectTime;
        }
    }

    /// <summary>
    /// Sets how long a title that lies in a movie lasts: its clip there gets the length, and with
    /// a ripple edit the clips after it on its track move along.
    /// </summary>
    [Serializable]
    public class SetSequenceTitleDurationTitleCommand : SequenceEditCommandBase, ISetSequenceTitleDurationTitleCommand
    {
        private ID _title;
        private int _instanceId;
        private MTime _duration;
        private double _before;

        public override Type CommandType { get { return typeof(ISetSequenceTitleDurationTitleCommand); } }

        public ID TitleObjId { set { _title = value; } }
        public Int32 InstanceId { set { _instanceId = value; } }
        public MTime Duration { set { _duration = value; } }

        private StandInTrack TrackOf(StandInSequence sequence)
        {
            return sequence.Tracks.FirstOrDefault(t => t.Clips.Any(c => c.ObjectId.Equals(_title)));
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _title != null && TrackOf(sequence) != null && _duration.IsAssigned && _duration > 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = TrackOf(sequence);
            StandInClip clip = track.Clips.First(c => c.ObjectId.Equals(_title));
            if (EditMode == SequenceEditMode.Ripple)
            {
                foreach (StandInClip later in track.Clips.Where(c => c.RecIn > clip.RecIn))
                    later.RecIn = later.RecIn + (_duration - clip.Duration);
            }
            clip.Duration = _duration;
            Titler titler = Titler.FromInstance(_instanceId);
            if (titler != null)
            {
                _before = titler.GetSceneDuration();
                SetTitleDuration((double)_duration);
            }
            return new[] { clip.ObjectId, track.ObjectId };
        }

        private void SetTitleDuration(double duration)
        {
            Titler titler = Titler.FromInstance(_instanceId);
            if (titler == null)
                return;
            titler.Scene.Values["Duration"] = duration;
            titler.Notify(Titler.Info(TitlerNotificationTypes.ObjectTime, titler.GetScene()));
        }

        public override void Undo()
        {
            base.Undo();
            SetTitleDuration(_before);
        }

        public override void Redo()
        {
            base.Redo();
            SetTitleDuration((double)_duration);
        }
    }

    #endregion

    #region Disc menu buttons

    /// <summary>
    /// What the commands on the selected disc menu buttons share.
    /// </summary>
    [Serializable]
    public abstract class ButtonTitleCommandBase : TitleCommandBase
    {
        protected static List<Titler.TitleObject> SelectedButtons(Titler titler)
        {
            return titler.Selection.Where(titler.IsDVDButton).Select(id => titler[id]).ToList();
        }

        protected override bool CanEdit(Titler titler)
        {
            return SelectedButtons(titler).Count > 0;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            List<Titler.TitleObject> buttons = SelectedButtons(titler);
            Change(titler, buttons);
            return buttons.Select(b => Titler.Info(TitlerNotificationTypes.DVDButtonChanged, b.Id)).ToList();
        }

        protected abstract void Change(Titler titler, List<Titler.TitleObject> buttons);
    }

    /// <summary>
    /// Makes the selected layers disc menu buttons of a type.
    /// </summary>
    [Serializable]
    public class CreateDVDButtonFromSelectionTitleCommand : ButtonTitleCommandBase, ICreateDVDButtonFromSelectionTitleCommand
    {
        private DVDButtonType _type;

        public override Type CommandType { get { return typeof(ICreateDVDButtonFromSelectionTitleCommand); } }

        public DVDButtonType ButtonType { set { _type = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _type != DVDButtonType.None && titler.Selection.Count > 0 && !titler.Selection.Any(titler.IsDVDButtonMember);
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            foreach (int id in titler.Selection)
                titler[id].ButtonType = _type;
            return base.Edit(titler);
        }

        protected override void Change(Titler titler, List<Titler.TitleObject> buttons)
        {
        }
    }

    /// <summary>
    /// Makes the selected buttons plain layers again.
    /// </summary>
    [Serializable]
    public class RemoveDVDButtonFromSelectionTitleCommand : ButtonTitleCommandBase, IRemoveDVDButtonFromSelectionTitleCommand
    {
        public override Type CommandType { get { return typeof(IRemoveDVDButtonFromSelectionTitleCommand); } }

        protected override void Change(Titler titler, List<Titler.TitleObject> buttons)
        {
            foreach (Titler.TitleObject button in buttons)
            {
                button.ButtonType = DVDButtonType.None;
                foreach (string name in new[] { "Default", "Still", "Highlight" })
                    button.Values.Remove(name);
            }
        }
    }

    /// <summary>
    /// Makes the (first) selected button the menu's default one, or none.
    /// </summary>
    [Serializable]
    public class SetDVDButtonAsDefaultFromSelectionTitleCommand : ButtonTitleCommandBase, ISetDVDButtonAsDefaultFromSelectionTitleCommand
    {
        private bool _default;

        public override Type CommandType { get { return typeof(ISetDVDButtonAsDefaultFromSelectionTitleCommand); } }

        public bool IsDefault { set { _default = value; } }

        protected override void Change(Titler titler, List<Titler.TitleObject> buttons)
        {
            if (_default)
            {
                for (int i = 0; i < titler.GetDVDButtonCount(); i++)
                    titler[titler.GetDVDButton(i)].Values.Remove("Default");
            }
            buttons[0].Values["Default"] = _default;
        }
    }

    [Serializable]
    public class SetDVDButtonHighlightFromSelectionTitleCommand : ButtonTitleCommandBase, ISetDVDButtonHighlightFromSelectionTitleCommand
    {
        private DVDButtonHighlightType _highlight;

        public override Type CommandType { get { return typeof(ISetDVDButtonHighlightFromSelectionTitleCommand); } }

        public DVDButtonHighlightType ButtonHighlight { set { _highlight = value; } }

        protected override void Change(Titler titler, List<Titler.TitleObject> buttons)
        {
            buttons.ForEach(b => b.Values["Highlight"] = _highlight);
        }
    }

    [Serializable]
    public class SetDVDButtonStillThumbnailFromSelectionTitleCommand : ButtonTitleCommandBase, ISetDVDButtonStillThumbnailFromSelectionTitleCommand
    {
        private bool _still;

        public override Type CommandType { get { return typeof(ISetDVDButtonStillThumbnailFromSelectionTitleCommand); } }

        public bool IsStill { set { _still = value; } }

        protected override void Change(Titler titler, List<Titler.TitleObject> buttons)
        {
            buttons.ForEach(b => b.Values["Still"] = _still);
        }
    }

    [Serializable]
    public class SetDVDButtonTypeFromSelectionTitleCommand : ButtonTitleCommandBase, ISetDVDButtonTypeFromSelectionTitleCommand
    {
        private DVDButtonType _type;

        public override Type CommandType { get { return typeof(ISetDVDButtonTypeFromSelectionTitleCommand); } }

        public DVDButtonType ButtonType { set { _type = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _type != DVDButtonType.None && base.CanEdit(titler);
        }

        protected override void Change(Titler titler, List<Titler.TitleObject> buttons)
        {
            buttons.ForEach(b => b.ButtonType = _type);
        }
    }

    /// <summary>
    /// Sets the colours of the menu's buttons (normal, active, selected); what is not given
    /// stays.
    /// </summary>
    [Serializable]
    public class SetDVDButtonColorsTitleCommand : TitleCommandBase, ISetDVDButtonColorsTitleCommand
    {
        private ISolidColorBrushParameterValue _normal;
        private ISolidColorBrushParameterValue _active;
        private ISolidColorBrushParameterValue _selected;

        public override Type CommandType { get { return typeof(ISetDVDButtonColorsTitleCommand); } }

        public ISolidColorBrushParameterValue NormalColor { set { _normal = value; } }
        public ISolidColorBrushParameterValue ActiveColor { set { _active = value; } }
        public ISolidColorBrushParameterValue SelectedColor { set { _selected = value; } }

        protected override bool CanEdit(Titler titler)
        {
            return _normal != null || _active != null || _selected != null;
        }

        protected override IEnumerable<TitleChangedInfo> Edit(Titler titler)
        {
            titler.Scene.Values["NormalColor"] = _normal ?? titler.GetDVDButtonNormalColor();
            titler.Scene.Values["ActiveColor"] = _active ?? titler.GetDVDButtonActiveColor();
            titler.Scene.Values["SelectedColor"] = _selected ?? titler.GetDVDButtonSelectedColor();
            return new[] { Titler.Info(TitlerNotificationTypes.DVDButtonChanged, titler.GetScene()) };
        }
    }

    #endregion
}
