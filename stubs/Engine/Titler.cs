// Stand-in for the native media engine, which is outside this code: the titler of a title (ITitler)
// that the title editor works on. It keeps the title's scene in memory: its layers (text, shape,
// media and group layers) in their order, front layer first, with their names, visibility, place,
// size, rotation, text, font, alignment, look and disc menu button settings, the looks and their
// details, the scene's duration, background and depth, the selection, and the text being edited.
// The engine's title commands (TitleCommands.cs, TitleTextCommands.cs, TitleObjectCommands.cs)
// change it; each change is told to Changed, from another thread as the engine does (the title
// editor's models hand it to their UI thread). Nothing is rendered.
// Members that no code calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class Titler : ITitler
    {
        /// <summary>
        /// A font of the title's font table.
        /// </summary>
        [Serializable]
        public class Font : IFontDetails
        {
            public string FontFamily { get; set; }
            public int PointsHeight { get; set; }
            public bool IsBold { get; set; }
            public bool IsItalic { get; set; }
            public bool IsUnderline { get; set; }
            public bool IsStrikeThrough { get; set; }
            public bool DoesSelectionInludeOtherFontFamilies { get; set; }
            public bool DoesSelectionIncludeOtherFontSizes { get; set; }
            public bool DoesSelectionIncludeOtherFontBolds { get; set; }
            public bool DoesSelectionIncludeOtherFontUnderlines { get; set; }
            public bool DoesSelectionIncludeOtherFontItalics { get; set; }

            public Font Clone()
            {
                return (Font)MemberwiseClone();
            }

            public bool SameAs(Font other)
            {
                return FontFamily == other.FontFamily && PointsHeight == other.PointsHeight && IsBold == other.IsBold
                    && IsItalic == other.IsItalic && IsUnderline == other.IsUnderline && IsStrikeThrough == other.IsStrikeThrough;
            }
        }

        /// <summary>
        /// An object of the scene: the scene itself or a layer. Positions are in scene coordinates
        /// (-0.5 to 0.5 from the centre, y up), sizes in fractions of the scene.
        /// </summary>
        [Serializable]
        public class TitleObject
        {
            public int Id;
            public TitlerObjectTypes Type;
            public string Name;
            public int ParentId;
            public List<int> Children = new List<int>();
            public bool IsVisible = true;
            public double X, Y, Width, Height;
            public string Text;
            public Font Font;
            public TextAlignTypes TextAlign = TextAlignTypes.Left;
            public TextFlowTypes TextFlow = TextFlowTypes.LeftToRightTopToBottom;
            public int LookId;
            public DVDButtonType ButtonType = DVDButtonType.None;
            public double Rotation;
            /// <summary>
            /// What else the commands set on the object, by parameter name (the scene's duration,
            /// background and depth, a button's settings, a layer's motion, ...).
            /// </summary>
            public Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// The parameter values of a look's detail (its fill and sizes).
            /// </summary>
            public List<IParameterValue> Parameters = new List<IParameterValue>();

            public TitleObject Clone()
            {
                TitleObject copy = (TitleObject)MemberwiseClone();
                copy.Children = new List<int>(Children);
                copy.Font = Font == null ? null : Font.Clone();
                copy.Values = new Dictionary<string, object>(Values);
                copy.Parameters = new List<IParameterValue>(Parameters);
                return copy;
            }

            public T Get<T>(string name, T fallback)
            {
                object value;
                return Values.TryGetValue(name, out value) ? (T)value : fallback;
            }

            public bool Contains(double x, double y)
            {
                return Math.Abs(x - X) <= Width / 2 && Math.Abs(y - Y) <= Height / 2;
            }
        }

        /// <summary>
        /// What undo puts back: the objects and the selection.
        /// </summary>
        [Serializable]
        public class State
        {
            internal Dictionary<int, TitleObject> Objects;
            internal List<int> Selection;
            internal int Cursor, SelectStart, SelectCount;
        }

        /// <summary>
        /// A detail of a look as the title editor reads it.
        /// </summary>
        private class LookDetail : ILookDetail
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public bool IsVisible { get; set; }
            public bool IsExpanded { get; set; }
            public IList<IParameterValue> ParameterValues { get; set; }
        }

        /// <summary>
        /// A number parameter of a look's detail.
        /// </summary>
        [Serializable]
        public class DoubleValue : IDoubleParameterValue
        {
            public ParameterTypes Type { get { return ParameterTypes.Double; } }
            public string Name { get; set; }
            public double Min { get; set; }
            public double Max { get; set; }
            public double Step { get; set; }
            public double Value { get; set; }
        }

        /// <summary>
        /// A picture or video fill (of the background or a detail): the media's name; it has no
        /// input in the title's document (SourceRefID -1).
        /// </summary>
        [Serializable]
        public class ImageValue : IImageParameterValue
        {
            public ParameterTypes Type { get; set; } = ParameterTypes.Image;
            public FillSpreadTypes FillSpreadType { get; set; }
            public string ImageName { get; set; }
            public int SourceRefID { get; set; }
        }

        private class ChangedArgs : TitleChangedEventArgs
        {
            private readonly IList<TitleChangedInfo> _infos;

            public ChangedArgs(IList<TitleChangedInfo> infos)
            {
                _infos = infos;
            }

            public override IList<TitleChangedInfo> ChangedObjectIds { get { return _infos; } }
        }

        private static readonly Dictionary<int, Titler> _titlers = new Dictionary<int, Titler>();
        private static int _lastTitlerId;
        /// <summary>
        /// What changes only how the title is shown, not the title.
        /// </summary>
        private static readonly TitlerNotificationTypes[] _viewChanges = { TitlerNotificationTypes.SelectSet, TitlerNotificationTypes.SelectClear,
            TitlerNotificationTypes.ShowSafeAreas, TitlerNotificationTypes.LookCurrent };
        private static readonly int[] _fontSizes = { 6, 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 32, 36, 48, 60, 72, 96, 120, 144, 200, 300, 400 };

        private readonly int _id;
        private uint _width;
        private uint _height;
        private readonly int _sceneId;
        private Dictionary<int, TitleObject> _objects = new Dictionary<int, TitleObject>();
        private List<int> _selection = new List<int>();
        private readonly List<Font> _fonts = new List<Font>();
        private int _lastObjectId;
        private int _editLayer;
        private string _editStartText;
        private double _pointerX;
        private double _pointerY;
        private State _simulationBase;
        private int _cursor;
        private int _selectStart;
        private int _selectCount;
        private bool _naturalPosition;
        private bool _safeAreas;
        private IMGMode _mode = IMGMode.Normal;
        private Task _notifications = Task.FromResult(0);

        public event EventHandler<TitleChangedEventArgs> Changed;

        public Titler(uint width, uint height, double duration) : this(width, height, duration, 0) { }

        /// <summary>
        /// A titler whose objects get ids above the first id; the ids below are left to the
        /// objects that are given theirs (a disc menu's buttons, by their render ids).
        /// </summary>
        internal Titler(uint width, uint height, double duration, int firstId)
        {
            _lastObjectId = firstId;
            _width = width;
            _height = height;
            SceneFormat = new VideoFormat { PixelX = width, PixelY = height, PixelAspect = 1.0, FrameLength = new MTime(0.04), InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None };
            _sceneId = NewObject(TitlerObjectTypes.Unknown, "Scene", 0).Id;
            Scene.Values["Duration"] = duration;
            lock (_titlers)
            {
                _id = ++_lastTitlerId;
                _titlers.Add(_id, this);
            }
        }

        /// <summary>
        /// The titler of an instance id (the InstanceId of a title command), or null.
        /// </summary>
        public static Titler FromInstance(int instanceId)
        {
            lock (_titlers)
            {
                Titler titler;
                return _titlers.TryGetValue(instanceId, out titler) ? titler : null;
            }
        }

        #region What the commands change

        internal TitleObject this[int id]
        {
            get
            {
                TitleObject obj;
                return _objects.TryGetValue(id, out obj) ? obj : null;
            }
        }

        internal IList<int> Selection { get { return _selection; } }

        internal int EditLayer { get { return _editLayer; } }

        internal TitleObject Scene { get { return this[_sceneId]; } }

        /// <summary>
        /// The text of the layer being edited as it was when its editing began or was last
        /// committed.
        /// </summary>
        internal string EditStartText
        {
            get { return _editStartText; }
            set { _editStartText = value; }
        }

        /// <summary>
        /// The point (scene coordinates from the centre, y down) last asked about with
        /// GetMouseFeedbackType: where a drag began.
        /// </summary>
        internal double PointerX { get { return _pointerX; } }

        internal double PointerY { get { return _pointerY; } }

        internal State GetState()
        {
            return new State
            {
                Objects = _objects.ToDictionary(p => p.Key, p => p.Value.Clone()),
                Selection = new List<int>(_selection),
                Cursor = _cursor,
                SelectStart = _selectStart,
                SelectCount = _selectCount
            };
        }

        /// <summary>
        /// Raised, as it happens, on each change of the title (the shown selection aside).
        /// </summary>
        internal event Action Modified;

        /// <summary>
        /// The title as its document's file keeps it.
        /// </summary>
        internal TitleState Save()
        {
            return new TitleState { Format = SceneFormat, SceneId = _sceneId, Scene = GetState() };
        }

        /// <summary>
        /// A titler of a saved title.
        /// </summary>
        internal static Titler Load(TitleState saved)
        {
            Titler titler = new Titler(0, 0, 0, saved.SceneId - 1);
            titler.SetFormat(saved.Format);
            titler.Restore(saved.Scene);
            return titler;
        }

        /// <summary>
        /// The format of the video the title is shown in (IPrepareTitleCommand): its picture size
        /// is the scene's.
        /// </summary>
        internal VideoFormat SceneFormat { get; private set; }

        internal void SetFormat(VideoFormat format)
        {
            SceneFormat = format;
            _width = format.PixelX ?? _width;
            _height = format.PixelY ?? _height;
        }

        internal void SetState(State state)
        {
            Restore(state);
            Notify(new TitleChangedInfo { type = TitlerNotificationTypes.SceneChange, ChangeType = TitlerChangeType.ObjectModel });
        }

        private void Restore(State state)
        {
            _objects = state.Objects.ToDictionary(p => p.Key, p => p.Value.Clone());
            _lastObjectId = Math.Max(_lastObjectId, _objects.Keys.Max());
            _selection = new List<int>(state.Selection);
            _cursor = state.Cursor;
            _selectStart = state.SelectStart;
            _selectCount = state.SelectCount;
            if (!_objects.ContainsKey(_editLayer))
                _editLayer = 0;
            if (_editLayer != 0)
                _editStartText = this[_editLayer].Text;
        }

        /// <summary>
        /// Before a command changes the titler: a simulated (preview) change is taken back first,
        /// so that previews replace each other and the change that ends them starts from where
        /// they began; returns the state before the change. A simulated change keeps it, for the
        /// preview's cancelling.
        /// </summary>
        internal State BeginChange(bool simulate)
        {
            if (_simulationBase != null)
                Restore(_simulationBase);
            State before = GetState();
            _simulationBase = simulate ? before : null;
            return before;
        }

        /// <summary>
        /// Takes back a simulated change.
        /// </summary>
        internal void CancelSimulation()
        {
            if (_simulationBase == null)
                return;
            SetState(_simulationBase);
            _simulationBase = null;
        }

        internal int NewId()
        {
            return ++_lastObjectId;
        }

        /// <summary>
        /// A new layer in front of the others of its parent.
        /// </summary>
        internal TitleObject NewObject(TitlerObjectTypes type, string name, int parentId)
        {
            return NewObject(type, name, parentId, ++_lastObjectId);
        }

        internal TitleObject NewObject(TitlerObjectTypes type, string name, int parentId, int id)
        {
            TitleObject obj = new TitleObject { Id = id, Type = type, Name = name, ParentId = parentId };
            _objects.Add(obj.Id, obj);
            if (parentId != 0)
                _objects[parentId].Children.Insert(0, obj.Id);
            return obj;
        }

        internal void RemoveObject(int id)
        {
            TitleObject obj = this[id];
            if (obj == null)
                return;
            foreach (int child in obj.Children.ToList())
                RemoveObject(child);
            this[obj.ParentId].Children.Remove(id);
            _objects.Remove(id);
            _selection.Remove(id);
            if (_editLayer == id)
                _editLayer = 0;
        }

        /// <summary>
        /// Puts the objects, in their order, into the parent right behind afterId (0: in front).
        /// </summary>
        internal void MoveObjects(IList<int> ids, int parentId, int afterId)
        {
            TitleObject parent = this[parentId];
            foreach (int id in ids)
                this[this[id].ParentId].Children.Remove(id);
            int index = afterId == 0 ? 0 : parent.Children.IndexOf(afterId) + 1;
            foreach (int id in ids)
            {
                parent.Children.Insert(index++, id);
                this[id].ParentId = parentId;
            }
        }

        /// <summary>
        /// Whether the object is the parent or lies inside it.
        /// </summary>
        internal bool IsInside(int id, int parentId)
        {
            for (int i = id; i != 0; i = this[i].ParentId)
            {
                if (i == parentId)
                    return true;
            }
            return false;
        }

        internal int AddFont(Font font)
        {
            int index = _fonts.FindIndex(f => f.SameAs(font));
            if (index < 0)
            {
                _fonts.Add(font.Clone());
                index = _fonts.Count - 1;
            }
            return index + 1;
        }

        internal Font FontOf(int fontId)
        {
            return fontId > 0 && fontId <= _fonts.Count ? _fonts[fontId - 1].Clone() : null;
        }

        internal void SetSelection(IEnumerable<int> ids)
        {
            _selection = ids.Where(id => _objects.ContainsKey(id) && id != _sceneId).Distinct().ToList();
        }

        /// <summary>
        /// The text layers of the selection, or the layer being edited.
        /// </summary>
        internal IEnumerable<TitleObject> SelectedTextLayers()
        {
            IEnumerable<int> ids = _editLayer != 0 ? new[] { _editLayer } : (IEnumerable<int>)_selection;
            return ids.Select(id => this[id]).Where(o => o != null && o.Type == TitlerObjectTypes.Text);
        }

        /// <summary>
        /// Tells the listeners of Changed about a change, in order, from another thread.
        /// </summary>
        internal void Notify(params TitleChangedInfo[] infos)
        {
            Action modified = Modified;
            if (modified != null && infos.Any(i => !_viewChanges.Contains(i.type)))
                modified();
            EventHandler<TitleChangedEventArgs> handler = Changed;
            if (handler == null || infos.Length == 0)
                return;
            ChangedArgs args = new ChangedArgs(infos);
            lock (_titlers)
            {
                _notifications = _notifications.ContinueWith(t => handler(this, args));
            }
        }

        internal static TitleChangedInfo Info(TitlerNotificationTypes type, int objectId)
        {
            return new TitleChangedInfo { type = type, ChangeType = TitlerChangeType.ObjectModel, ObjectId1 = objectId };
        }

        internal static TitleChangedInfo Info(TitlerNotificationTypes type, int objectId, string parameter)
        {
            TitleChangedInfo info = Info(type, objectId);
            info.Parameter = parameter;
            return info;
        }

        internal int GrowFontSize(int size, int direction)
        {
            if (direction > 0)
                return _fontSizes.Where(s => s > size).DefaultIfEmpty(_fontSizes.Last()).First();
            return _fontSizes.Where(s => s < size).DefaultIfEmpty(_fontSizes.First()).Last();
        }

        #endregion

        #region Scene and objects

        public void RequestSeek()
        {
        }

        public uint SelectedObject
        {
            get { return _selection.Count > 0 ? (uint)_selection[0] : 0; }
        }

        public int GetTitlerID() { return _id; }

        /// <summary>
        /// How far the object is turned, in steps of 45 degrees (0 to 3).
        /// </summary>
        public int GetObjectRotationQuadrant(int objectId)
        {
            TitleObject obj = this[objectId];
            return obj == null ? 0 : (((int)Math.Round(obj.Rotation / 45.0)) % 4 + 4) % 4;
        }

        public int GetScene() { return _sceneId; }

        public uint GetSceneWidth() { return _width; }

        public uint GetSceneHeight() { return _height; }

        public double GetSceneDuration() { return Scene.Get("Duration", 0.0); }

        public bool GetSceneStereoscopic() { return Scene.Get("Stereoscopic", false); }

        public double GetTextLayerDepth() { return Scene.Get("PositionZ", 0.0); }

        public int GetParent(int objectId)
        {
            TitleObject obj = this[objectId];
            return obj == null ? 0 : obj.ParentId;
        }

        public bool IsObjectVisible(int objectId)
        {
            TitleObject obj = this[objectId];
            return obj != null && obj.IsVisible;
        }

        public bool IsObjectLayerType(int Id)
        {
            TitleObject obj = this[Id];
            return obj != null && Id != _sceneId && obj.Type != TitlerObjectTypes.Unknown;
        }

        public string GetObjectName(int ObjectId)
        {
            TitleObject obj = this[ObjectId];
            return obj == null ? null : obj.Name;
        }

        public TitlerObjectTypes GetObjectType(int objectId)
        {
            TitleObject obj = this[objectId];
            return obj == null ? TitlerObjectTypes.Unknown : obj.Type;
        }

        public IList<int> GetTopLevelLayers() { return new List<int>(this[_sceneId].Children); }

        public int GetLayerCount() { return this[_sceneId].Children.Count; }

        public uint GetGroupCount(int groupObjectId)
        {
            TitleObject obj = this[groupObjectId];
            return obj == null ? 0 : (uint)obj.Children.Count;
        }

        public int GetGroupObject(int groupObjectId, uint index)
        {
            TitleObject obj = this[groupObjectId];
            return obj != null && index < obj.Children.Count ? obj.Children[(int)index] : 0;
        }

        public double GetObjectTimeStart(int objectId) { return 0; }

        public double GetObjectTimeEnd(int objectId) { return GetSceneDuration(); }

        public double GetEnterMotionDuration(int objectId) { return 0; }

        public double GetExitMotionDuration(int objectId) { return 0; }

        /// <summary>
        /// The front layer at the point (scene coordinates from the centre, y down), or -1 (what
        /// the title editor takes for none).
        /// </summary>
        public int GetObject(double positionX, double positionY)
        {
            int hit = Hit(_sceneId, positionX, -positionY);
            return hit != 0 ? hit : -1;
        }

        private int Hit(int parentId, double x, double y)
        {
            foreach (int id in this[parentId].Children)
            {
                TitleObject obj = this[id];
                if (!obj.IsVisible)
                    continue;
                if (obj.Type == TitlerObjectTypes.Group)
                {
                    if (Hit(id, x, y) != 0)
                        return id;
                }
                else if (obj.Contains(x, y))
                {
                    return id;
                }
            }
            return 0;
        }

        public MouseFeedbackTypes GetMouseFeedbackType(double positionX, double positionY, double width, double height)
        {
            if (width == 0 && height == 0)
            {
                _pointerX = positionX;
                _pointerY = positionY;
            }
            if (width != 0 || height != 0)
            {
                // A rectangle: whether it meets a layer.
                double left = Math.Min(positionX, positionX + width), right = Math.Max(positionX, positionX + width);
                double top = Math.Min(-positionY, -(positionY + height)), bottom = Math.Max(-positionY, -(positionY + height));
                bool meets = this[_sceneId].Children.Select(id => this[id]).Any(o => o.IsVisible
                    && Math.Abs((left + right) / 2 - o.X) <= (right - left + o.Width) / 2 && Math.Abs((top + bottom) / 2 - o.Y) <= (bottom - top + o.Height) / 2);
                return meets ? MouseFeedbackTypes.Multiple : MouseFeedbackTypes.None;
            }
            int hit = GetObject(positionX, positionY);
            if (hit == -1)
                return MouseFeedbackTypes.None;
            if (hit == _editLayer)
                return MouseFeedbackTypes.Input;
            return _selection.Contains(hit) ? MouseFeedbackTypes.Handle_Move : MouseFeedbackTypes.Object;
        }

        public void ReplaceStringInTitle(string original, string replacement)
        {
            foreach (TitleObject obj in _objects.Values.Where(o => o.Text != null && o.Text.Contains(original)))
            {
                obj.Text = obj.Text.Replace(original, replacement);
                Notify(Info(TitlerNotificationTypes.TextChange, obj.Id));
            }
        }

        #endregion

        #region Selection

        public uint GetSelectedObjectCount() { return (uint)_selection.Count; }

        public int GetSelectedObject(uint index)
        {
            return index < _selection.Count ? _selection[(int)index] : 0;
        }

        public bool IsObjectSelected(int objectId) { return _selection.Contains(objectId); }

        public bool DoesSelectionIncludeNonTextLayerObject()
        {
            return _selection.Any(id => this[id].Type == TitlerObjectTypes.Shape || this[id].Type == TitlerObjectTypes.Media);
        }

        /// <summary>
        /// True when the selected layers are in one group.
        /// </summary>
        public bool CanRegroup()
        {
            return _selection.Count > 0 && _selection.Select(id => this[id].ParentId).Distinct().Count() == 1
                && this[_selection[0]].ParentId != _sceneId;
        }

        public void CreateSelectionRectangle(double startx, double starty, double endx, double endy)
        {
            AdjustSelectionRectangle(startx, starty, endx, endy);
        }

        public void AdjustSelectionRectangle(double startx, double starty, double endx, double endy)
        {
            double left = Math.Min(startx, endx), right = Math.Max(startx, endx);
            double top = Math.Min(-starty, -endy), bottom = Math.Max(-starty, -endy);
            SetSelection(this[_sceneId].Children.Where(id =>
            {
                TitleObject o = this[id];
                return o.IsVisible && o.X >= left && o.X <= right && o.Y >= top && o.Y <= bottom;
            }));
            Notify(Info(_selection.Count > 0 ? TitlerNotificationTypes.SelectSet : TitlerNotificationTypes.SelectClear, 0));
        }

        public void DestroySelectionRectangle()
        {
        }

        /// <summary>
        /// The selected layers (a group as the layers in it) as the titler's clipboard text: one
        /// line per layer, its type, name, text, place, size, rotation and look.
        /// </summary>
        public string CopySelectedObjects()
        {
            return string.Join(Environment.NewLine, Leaves(_selection).Select(o => string.Join("\t", o.Type, Uri.EscapeDataString(o.Name ?? ""),
                Uri.EscapeDataString(o.Text ?? ""), Format(o.X), Format(o.Y), Format(o.Width), Format(o.Height), Format(o.Rotation), o.LookId)));
        }

        private static string Format(double value)
        {
            return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The layers of the objects that are no group, with those inside the groups among them.
        /// </summary>
        internal IEnumerable<TitleObject> Leaves(IEnumerable<int> ids)
        {
            foreach (TitleObject obj in ids.Select(id => this[id]).Where(o => o != null))
            {
                if (obj.Type != TitlerObjectTypes.Group)
                    yield return obj;
                else
                    foreach (TitleObject child in Leaves(obj.Children))
                        yield return child;
            }
        }

        #endregion

        #region Text editing

        public void TextLayer_EnterTextEditMode(int ObjectId)
        {
            TitleObject obj = this[ObjectId];
            if (obj == null || obj.Type != TitlerObjectTypes.Text)
                return;
            _editLayer = ObjectId;
            _editStartText = obj.Text;
            _cursor = obj.Text.Length;
            _selectStart = _cursor;
            _selectCount = 0;
            SetSelection(new[] { ObjectId });
            Notify(Info(TitlerNotificationTypes.SelectSet, ObjectId, "input"));
        }

        public void TextLayer_ExitTextEditMode()
        {
            if (_editLayer == 0)
                return;
            int layer = _editLayer;
            _editLayer = 0;
            _selectCount = 0;
            Notify(Info(TitlerNotificationTypes.SelectSet, layer));
        }

        public void TextLayer_SetSelect(int selectStart, int selectCount)
        {
            int length = TextLayer_GetLetterCount();
            _selectStart = Math.Max(0, Math.Min(selectStart, length));
            _selectCount = Math.Max(0, Math.Min(selectCount, length - _selectStart));
            _cursor = _selectStart + _selectCount;
            Notify(Info(TitlerNotificationTypes.SelectClear, _editLayer, "input"));
        }

        public void TextLayer_SelectTextLayerText(int start, int count)
        {
            TextLayer_SetSelect(start, count);
        }

        /// <summary>
        /// Selects the word (letters and digits) at the cursor.
        /// </summary>
        public void TextLayer_SelectWord()
        {
            string text = TextLayer_GetText();
            int start = _cursor, end = _cursor;
            while (start > 0 && char.IsLetterOrDigit(text[start - 1]))
                start--;
            while (end < text.Length && char.IsLetterOrDigit(text[end]))
                end++;
            TextLayer_SetSelect(start, end - start);
        }

        /// <summary>
        /// Selects the line at the cursor.
        /// </summary>
        public void TextLayer_SelectLine()
        {
            int[] line = Lines(TextLayer_GetText())[LineAt(_cursor)];
            TextLayer_SetSelect(line[0], line[1]);
        }

        /// <summary>
        /// Moves the cursor of the text being edited; with select, the letters between where the
        /// selection began and the cursor are selected.
        /// </summary>
        internal void MoveCursor(CursorMoveTypes move, bool select)
        {
            string text = TextLayer_GetText();
            List<int[]> lines = Lines(text);
            int line = LineAt(_cursor);
            int column = _cursor - lines[line][0];
            int anchor = _cursor == _selectStart ? _selectStart + _selectCount : _selectStart;
            int cursor = _cursor;
            switch (move)
            {
                case CursorMoveTypes.LeftLetter: cursor = Math.Max(0, cursor - 1); break;
                case CursorMoveTypes.RightLetter: cursor = Math.Min(text.Length, cursor + 1); break;
                case CursorMoveTypes.LeftWord:
                    while (cursor > 0 && !char.IsLetterOrDigit(text[cursor - 1]))
                        cursor--;
                    while (cursor > 0 && char.IsLetterOrDigit(text[cursor - 1]))
                        cursor--;
                    break;
                case CursorMoveTypes.RightWord:
                    while (cursor < text.Length && char.IsLetterOrDigit(text[cursor]))
                        cursor++;
                    while (cursor < text.Length && !char.IsLetterOrDigit(text[cursor]))
                        cursor++;
                    break;
                case CursorMoveTypes.UpLine:
                case CursorMoveTypes.DownLine:
                    int to = Math.Max(0, Math.Min(lines.Count - 1, line + (move == CursorMoveTypes.UpLine ? -1 : 1)));
                    cursor = lines[to][0] + Math.Min(column, lines[to][1]);
                    break;
                case CursorMoveTypes.StartLayer: cursor = 0; break;
                case CursorMoveTypes.EndLayer: cursor = text.Length; break;
                case CursorMoveTypes.MousePosition: cursor = LetterAt(this[_editLayer], lines, _pointerX, -_pointerY); break;
            }
            if (!select)
                anchor = cursor;
            _selectStart = Math.Min(anchor, cursor);
            _selectCount = Math.Abs(cursor - anchor);
            _cursor = cursor;
        }

        /// <summary>
        /// The lines of a text: where each begins and how many letters it has.
        /// </summary>
        private static List<int[]> Lines(string text)
        {
            List<int[]> lines = new List<int[]>();
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == '\r' || text[i] == '\n')
                {
                    lines.Add(new[] { start, i - start });
                    start = i + 1;
                }
            }
            return lines;
        }

        private int LineAt(int index)
        {
            List<int[]> lines = Lines(TextLayer_GetText());
            return Math.Max(0, lines.FindLastIndex(l => l[0] <= index));
        }

        /// <summary>
        /// The letter place nearest to a point of the scene (y up) in a text layer whose lines
        /// share its height and whose letters share each line's width.
        /// </summary>
        private static int LetterAt(TitleObject layer, List<int[]> lines, double x, double y)
        {
            double top = layer.Y + layer.Height / 2;
            int line = Math.Max(0, Math.Min(lines.Count - 1, (int)((top - y) / layer.Height * lines.Count)));
            double part = layer.Width > 0 ? (x - (layer.X - layer.Width / 2)) / layer.Width : 0;
            return lines[line][0] + Math.Max(0, Math.Min(lines[line][1], (int)Math.Round(part * lines[line][1])));
        }

        public void TextLayer_InsertText(string Text, int FontId, int LookId, int Kerning, bool DeleteExisting, bool DeleteSelected)
        {
            TitleObject obj = this[_editLayer];
            if (obj == null)
                return;
            if (DeleteExisting)
            {
                obj.Text = string.Empty;
                _cursor = 0;
                _selectCount = 0;
            }
            else if (DeleteSelected && _selectCount > 0)
            {
                DeleteSelection(obj);
            }
            obj.Text = obj.Text.Insert(_cursor, Text ?? string.Empty);
            _cursor += (Text ?? string.Empty).Length;
            _selectStart = _cursor;
            Notify(Info(TitlerNotificationTypes.TextChange, obj.Id));
        }

        public void TextLayer_DeleteText(TextDeleteTypes DeleteType)
        {
            TitleObject obj = this[_editLayer];
            if (obj == null)
                return;
            if (_selectCount > 0)
                DeleteSelection(obj);
            else if (DeleteType == TextDeleteTypes.Left && _cursor > 0)
                obj.Text = obj.Text.Remove(--_cursor, 1);
            else if (DeleteType == TextDeleteTypes.Right && _cursor < obj.Text.Length)
                obj.Text = obj.Text.Remove(_cursor, 1);
            else
                return;
            _selectStart = _cursor;
            Notify(Info(TitlerNotificationTypes.TextChange, obj.Id));
        }

        private void DeleteSelection(TitleObject obj)
        {
            obj.Text = obj.Text.Remove(_selectStart, _selectCount);
            _cursor = _selectStart;
            _selectCount = 0;
        }

        public int TextLayer_GetCurrentCursor() { return _cursor; }

        public int TextLayer_GetSelectStart() { return _selectStart; }

        public int TextLayer_GetSelectCount() { return _selectCount; }

        public int TextLayer_GetLetterCount()
        {
            TitleObject obj = this[_editLayer];
            return obj == null ? 0 : obj.Text.Length;
        }

        public string TextLayer_GetText()
        {
            TitleObject obj = this[_editLayer];
            return obj == null ? string.Empty : obj.Text;
        }

        // The title editor reads the input as the text layer being edited (-1: none) and, after a
        // drag in it, its text selection; the stand-in hit-tests no letters, so that stays as is.
        public int GetInputStart() { return _selectStart; }

        public int GetInputCount() { return _selectCount; }

        public int GetSelectedInputId() { return _editLayer != 0 ? _editLayer : -1; }

        #endregion

        #region Fonts and text attributes

        public int CreateTextFont(string FontFamily, int FontSize, bool IsItalic, bool IsBold, bool IsUnderline, bool IsStrikeout)
        {
            return AddFont(new Font { FontFamily = FontFamily, PointsHeight = FontSize, IsItalic = IsItalic, IsBold = IsBold, IsUnderline = IsUnderline, IsStrikeThrough = IsStrikeout });
        }

        /// <summary>
        /// The font of the selected text, with what differs within it; null without selected text.
        /// </summary>
        public IFontDetails CalculateCurrentFont()
        {
            List<Font> fonts = SelectedTextLayers().Select(o => o.Font).ToList();
            if (fonts.Count == 0)
                return null;
            Font font = fonts[0].Clone();
            font.DoesSelectionInludeOtherFontFamilies = fonts.Any(f => f.FontFamily != font.FontFamily);
            font.DoesSelectionIncludeOtherFontSizes = fonts.Any(f => f.PointsHeight != font.PointsHeight);
            font.DoesSelectionIncludeOtherFontBolds = fonts.Any(f => f.IsBold != font.IsBold);
            font.DoesSelectionIncludeOtherFontItalics = fonts.Any(f => f.IsItalic != font.IsItalic);
            font.DoesSelectionIncludeOtherFontUnderlines = fonts.Any(f => f.IsUnderline != font.IsUnderline);
            return font;
        }

        /// <summary>
        /// The font id of the selected text when it has one font, else 0.
        /// </summary>
        public int GetCurrentFont()
        {
            List<Font> fonts = SelectedTextLayers().Select(o => o.Font).ToList();
            if (fonts.Count == 0 || fonts.Any(f => !f.SameAs(fonts[0])))
                return 0;
            return AddFont(fonts[0]);
        }

        public int GetFontGrowSize(int CurrentSize) { return GrowFontSize(CurrentSize, 1); }

        public int GetFontShrinkSize(int CurrentSize) { return GrowFontSize(CurrentSize, -1); }

        public int GetFontMinSize() { return _fontSizes.First(); }

        public int GetFontMaxSize() { return _fontSizes.Last(); }

        public TextAlignTypes CalculateTextAlignType()
        {
            List<TextAlignTypes> aligns = SelectedTextLayers().Select(o => o.TextAlign).Distinct().ToList();
            return aligns.Count == 1 ? aligns[0] : TextAlignTypes.Unknown;
        }

        public TextFlowTypes CalculateTextFlowType()
        {
            List<TextFlowTypes> flows = SelectedTextLayers().Select(o => o.TextFlow).Distinct().ToList();
            return flows.Count == 1 ? flows[0] : TextFlowTypes.Unknown;
        }

        #endregion

        #region Looks

        // A look is an object of the titler outside the scene; its details (face, edge, shadow)
        // are its children, front detail first.

        public IList<ILookDetail> GetLookDetails(int LookId)
        {
            TitleObject look = this[LookId];
            return look == null ? new List<ILookDetail>() : look.Children.Select(id => GetLookDetail(id)).ToList();
        }

        public ILookDetail GetLookDetail(int DetailId)
        {
            TitleObject detail = this[DetailId];
            if (detail == null || detail.Type != TitlerObjectTypes.Detail)
                return null;
            return new LookDetail { ID = detail.Id, Name = detail.Name, IsVisible = detail.IsVisible, IsExpanded = detail.Get("Expanded", false), ParameterValues = new List<IParameterValue>(detail.Parameters) };
        }

        public int GetLookDetail(int LookId, int DetailIndex)
        {
            TitleObject look = this[LookId];
            return look != null && DetailIndex >= 0 && DetailIndex < look.Children.Count ? look.Children[DetailIndex] : -1;
        }

        public int GetLookDetailCount(int LookId)
        {
            TitleObject look = this[LookId];
            return look == null ? 0 : look.Children.Count;
        }

        internal TitleObject NewDetail(int lookId, DetailTypes type)
        {
            return NewObject(TitlerObjectTypes.Detail, type.ToString(), lookId);
        }

        /// <summary>
        /// The look of the selection when it has one, else -1.
        /// </summary>
        public int CalculateCurrentLook()
        {
            List<int> looks = _selection.Select(id => this[id].LookId).Distinct().ToList();
            return looks.Count == 1 && this[looks[0]] != null ? looks[0] : -1;
        }

        public int GetCurrentLook() { return CalculateCurrentLook(); }

        public bool DoesSelectionAcceptLooks() { return _selection.Any(DoesObjectAcceptLooks); }

        public bool DoesObjectAcceptLooks(int objectId)
        {
            TitlerObjectTypes type = GetObjectType(objectId);
            return type == TitlerObjectTypes.Text || type == TitlerObjectTypes.Shape || type == TitlerObjectTypes.Media;
        }

        public bool IsLookUsedByNonSelectedObjects()
        {
            int look = CalculateCurrentLook();
            return look != 0 && _objects.Values.Any(o => o.LookId == look && !_selection.Contains(o.Id));
        }

        public bool DoesSelectionIncludeOtherLooks()
        {
            return _selection.Select(id => this[id].LookId).Distinct().Count() > 1;
        }

        /// <summary>
        /// A copy of the look, with copies of its details in their order; -1 for no look.
        /// </summary>
        public int DuplicateLook(int LookId)
        {
            TitleObject look = this[LookId];
            if (look == null)
                return -1;
            TitleObject copy = NewObject(TitlerObjectTypes.Unknown, look.Name, 0);
            foreach (int detailId in look.Children)
            {
                TitleObject detail = this[detailId].Clone();
                detail.Id = NewId();
                detail.ParentId = copy.Id;
                _objects.Add(detail.Id, detail);
                copy.Children.Add(detail.Id);
            }
            return copy.Id;
        }

        /// <summary>
        /// A new look with a face.
        /// </summary>
        public int CreateDefaultLook()
        {
            TitleObject look = NewObject(TitlerObjectTypes.Unknown, "Look", 0);
            NewDetail(look.Id, DetailTypes.Face);
            return look.Id;
        }

        public void ApplyLookToSelected(int LookId, bool resetLookUsedByUnselected)
        {
            foreach (int id in _selection.Where(DoesObjectAcceptLooks))
            {
                this[id].LookId = LookId;
                Notify(Info(TitlerNotificationTypes.LookCurrent, id));
            }
        }

        public void ExpandDetail(int DetailId, bool IsExpanded)
        {
            TitleObject detail = this[DetailId];
            if (detail != null)
                detail.Values["Expanded"] = IsExpanded;
        }

        #endregion

        #region Background (kept with the scene; its media and audio have no input in the title's document)

        public BackgroundType GetBackgroundType() { return Scene.Get("BackgroundType", BackgroundType.None); }

        public ISolidColorBrushParameterValue GetBackgroundColor() { return Scene.Get<object>("Background", null) as ISolidColorBrushParameterValue; }

        public ILinearGradientBrushParameterValue GetBackgroundGradient() { return Scene.Get<object>("Background", null) as ILinearGradientBrushParameterValue; }

        public IImageParameterValue GetBackgroundImage() { return Scene.Get<object>("Background", null) as IImageParameterValue; }

        /// <summary>
        /// The id of the background, or -1 for none.
        /// </summary>
        public int GetBackgroundID() { return Scene.Get("BackgroundId", -1); }

        public double GetBackgroundOpacityValue() { return Scene.Get("BackgroundOpacity", 1.0); }

        public BackgroundFitModeTypes GetBackgroundFitModeType() { return Scene.Get("BackgroundFitMode", BackgroundFitModeTypes.FitMode_None); }

        public bool HasBackgroundLumaKeyer() { return Scene.Get("BackgroundLumaKeyer", false); }

        /// <summary>
        /// The id of the background audio, or -1 for none.
        /// </summary>
        public int GetBackgroundAudioID() { return Scene.Get("BackgroundAudio", -1); }

        public int GetBackgroundAudioSourceRefID() { return -1; }

        public double GetBackgroundAudioFadeDuration() { return Scene.Get("BackgroundAudioFade", 0.0); }

        #endregion

        #region Display

        public void SetRenderNaturalPosition(bool RenderNaturalPosition, bool refresh)
        {
            _naturalPosition = RenderNaturalPosition;
        }

        public bool GetRenderNaturalPosition() { return _naturalPosition; }

        public void ShowSafeAreas(bool showSafeAreas)
        {
            _safeAreas = showSafeAreas;
            Notify(Info(TitlerNotificationTypes.ShowSafeAreas, showSafeAreas ? 1 : 0));
        }

        public bool AreSafeAreasShown() { return _safeAreas; }

        public IMGMode GetIMGMode() { return _mode; }

        public void SetIMGMode(IMGMode NewMode) { _mode = NewMode; }

        public void ReleaseIMGInstance()
        {
            lock (_titlers)
            {
                _titlers.Remove(_id);
            }
        }

        #endregion

        #region Disc menu buttons

        public bool IsDVDButton(int objectId)
        {
            TitleObject obj = this[objectId];
            return obj != null && obj.ButtonType != DVDButtonType.None;
        }

        public bool IsDVDButtonMember(int objectId)
        {
            for (int id = objectId; id != 0 && this[id] != null; id = this[id].ParentId)
            {
                if (IsDVDButton(id))
                    return true;
            }
            return false;
        }

        public int GetDVDButtonID(int objectId) { return IsDVDButton(objectId) ? objectId : 0; }

        public bool DoesSelectionIncludeDVDMediaLayer() { return false; }

        private List<int> Buttons()
        {
            return _objects.Values.Where(o => o.ButtonType != DVDButtonType.None).Select(o => o.Id).OrderBy(id => id).ToList();
        }

        public int GetDVDButtonCount() { return Buttons().Count; }

        public int GetDVDButton(int buttonIndex)
        {
            List<int> buttons = Buttons();
            return buttonIndex >= 0 && buttonIndex < buttons.Count ? buttons[buttonIndex] : -1;
        }

        public DVDButtonType GetDVDButtonType(int objectId)
        {
            TitleObject obj = this[objectId];
            return obj == null ? DVDButtonType.None : obj.ButtonType;
        }

        public DVDButtonHighlightType GetDVDButtonHighlightType(int objectId) { return ButtonValue(objectId, "Highlight", DVDButtonHighlightType.Alpha); }

        public bool IsDVDButtonDefault(int objectId) { return ButtonValue(objectId, "Default", false); }

        public bool IsDVDButtonAutoPlay(int objectId) { return false; }

        public bool IsDVDButtonStillThumbnail(int objectId) { return ButtonValue(objectId, "Still", false); }

        private T ButtonValue<T>(int objectId, string name, T fallback)
        {
            TitleObject obj = this[objectId];
            return obj == null ? fallback : obj.Get(name, fallback);
        }

        public ISolidColorBrushParameterValue GetDVDButtonNormalColor() { return Scene.Get<ISolidColorBrushParameterValue>("NormalColor", null); }

        public ISolidColorBrushParameterValue GetDVDButtonActiveColor() { return Scene.Get<ISolidColorBrushParameterValue>("ActiveColor", null); }

        public ISolidColorBrushParameterValue GetDVDButtonSelectedColor() { return Scene.Get<ISolidColorBrushParameterValue>("SelectedColor", null); }

        /// <summary>
        /// The button layer takes the label as its name and text; a label it has already changes
        /// nothing.
        /// </summary>
        public void SetButtonLabel(int objectRefId, string newLabel)
        {
            TitleObject obj = this[objectRefId];
            if (obj == null || obj.Name == newLabel)
                return;
            obj.Name = newLabel;
            obj.Text = newLabel;
            Notify(Info(TitlerNotificationTypes.ParameterChange, objectRefId, "Name"));
        }

        #endregion

        #region Not called by the title editor

        public uint GetParametersCount(int objectId) { throw new NotSupportedException(); }
        public TitlerParameter GetParameter(int objectId, uint index) { throw new NotSupportedException(); }
        public string GetParameterStringValue(int objectId, uint index) { throw new NotSupportedException(); }
        public TitlerParameter GetParameter(int objectId, string parameterName) { throw new NotSupportedException(); }
        public string GetParameterStringValue(int objectId, string parameterName) { throw new NotSupportedException(); }
        public uint GetChildCount(int objectId) { throw new NotSupportedException(); }
        public int GetChild(int objectId, uint index) { throw new NotSupportedException(); }
        public bool SaveSceneToFile(string filePath) { throw new NotSupportedException(); }
        public string GetTitleData() { throw new NotSupportedException(); }
        public void TextLayer_SetCurrentFont(string FontFamily, int FontSize, bool IsItalic, bool IsBold, bool IsUnderline, bool IsStrikeout) { throw new NotSupportedException(); }
        public int TextLayer_GetLetterCode(int letterIndex) { throw new NotSupportedException(); }
        public bool TextLayer_GetUseName(int objectID) { throw new NotSupportedException(); }
        public int TextLayer_GetFont(int LetterIndex) { throw new NotSupportedException(); }
        public bool DoesSelectionIncludeOtherFontFamilies() { throw new NotSupportedException(); }
        public bool DoesSelectionIncludeOtherFontSizes() { throw new NotSupportedException(); }
        public TextAlignTypes GetObjectTextAlignType(int ObjectId) { throw new NotSupportedException(); }
        public TextFlowTypes GetObjectTextFlowType(int ObjectId) { throw new NotSupportedException(); }
        public bool HasEnterMotion(int objectId) { throw new NotSupportedException(); }
        public bool HasEmphasisMotion(int objectId) { throw new NotSupportedException(); }
        public bool HasExitMotion(int objectId) { throw new NotSupportedException(); }
        public string GetEnterMotionName(int objectId) { throw new NotSupportedException(); }
        public string GetEmphasisMotionName(int objectId) { throw new NotSupportedException(); }
        public string GetExitMotionName(int objectId) { throw new NotSupportedException(); }
        public double GetBackgroundVideoMarkIn() { throw new NotSupportedException(); }
        public double GetFillVideoMarkIn(int DetailId) { throw new NotSupportedException(); }
        public bool IsDVDButtonAutoType(int objectId) { throw new NotSupportedException(); }
        public int GetDVDButtonRefID(int objectId) { throw new NotSupportedException(); }
        public bool IsDVDButtonMedia(int objectId) { throw new NotSupportedException(); }
        public IObjectGeometry GetObjectGeometry(int objectId) { throw new NotSupportedException(); }

        #endregion
    }
}
