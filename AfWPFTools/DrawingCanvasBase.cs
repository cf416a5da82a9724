/*
 * Provides a Canvas that renders its own list of GraphBase visuals, and a tools control that
 * drives it. The canvas reports VisualChildrenCount and GetVisualChild from _graphicsList, so the
 * graphs added through AddGraph, InsertGraph or ReplaceGraph are what it displays and hit-tests,
 * and each graph is addressed by its index in that list. Mouse input on the canvas is raised again
 * as SourceMouseDown, SourceMouseMove and SourceMouseUp. DrawingToolsBase subscribes to these when
 * its DrawTarget is set and forwards each one to the tool at _curToolIndex, passing the canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class DrawingCanvasBase : Canvas, IDrawSource
    {
        public event MouseButtonEventHandler SourceMouseDown;
        public event MouseEventHandler SourceMouseMove;
        public event MouseButtonEventHandler SourceMouseUp;

        /// <summary>
        /// Created with this canvas as its parent, so adding a GraphBase here makes it a visual
        /// child; list order is drawing order, with later entries on top, which MakeHitTest relies
        /// on.
        /// </summary>
        protected VisualCollection _graphicsList;
        private bool _bMultiSelect;

        public DrawingCanvasBase()
        {
            _graphicsList = new VisualCollection(this);
            this.FocusVisualStyle = null;
            this.Loaded += OnCanvasLoaded;
            this.MouseDown += OnMouseDown;
            this.MouseMove += OnMouseMove;
            this.MouseUp += OnMouseUp;
            this.Unloaded += OnCanvasUnLoaded; 
        }

        /// <summary>
        /// Deleting and inserting at the same index keeps the graph's position and every other
        /// graph's index; an out-of-range index does nothing.
        /// </summary>
        public void ReplaceGraph(GraphBase g, int index)
        {
            if (index < 0 || index >= _graphicsList.Count)
                return;
            DeleteGraph(index);
            InsertGraph(g, index);
        }

        public void AddGraph(GraphBase g)
        {
            _graphicsList.Add(g);
        }

        public void InsertGraph(GraphBase g, int index)
        {
            _graphicsList.Insert(index, g);
        }

        public void DeleteGraph(int index)
        {
            if (index < 0 || index >= _graphicsList.Count)
                return;
            _graphicsList.RemoveAt(index);
        }

        public void DeleteGraph(GraphBase g)
        {
            _graphicsList.Remove(g);
        }

        /// <summary>
        /// With CanMultiSelect the chosen graph is added to the current selection and nothing is
        /// cleared; otherwise every GraphBase is set, so only the one at index stays selected.
        /// Entries that are not GraphBase are skipped.
        /// </summary>
        public void SelectGraph(int index)
        {
            if (index < 0 || index >= _graphicsList.Count)
                return;
            if (CanMultiSelect)
            {
                if (_graphicsList[index] is GraphBase)
                {
                    (_graphicsList[index] as GraphBase).IsSelected = true;
                }
            }
            else
            {
                for (int i = 0; i < _graphicsList.Count; i++)
                {
                    GraphBase g = _graphicsList[i] as GraphBase;
                    if (g != null)
                        g.IsSelected = i == index ? true : false;
                }
            }
        }

        /// <summary>
        /// Indices come back in ascending list order; an empty list means nothing is selected.
        /// </summary>
        public List<int> GetSelectedGraph()
        {
            List<int> re = new List<int>();
            for (int i = 0; i < _graphicsList.Count; i++)
            {
                if (_graphicsList[i] is GraphBase && (_graphicsList[i] as GraphBase).IsSelected)
                {
                    re.Add(i);
                }
            }
            return re;
        }

        public GraphBase GetGraph(int index)
        {
            if (index < 0 || index >= _graphicsList.Count)
                return null;
            return _graphicsList[index] as GraphBase;
        }

        public BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            // The list is searched from the end, so the top-most graphic wins over the ones drawn
            // beneath it.
            for (int i = _graphicsList.Count - 1; i >= 0; i--)
            {
                Visual g = _graphicsList[i];
                if (g is GraphBase)
                {
                    BraverenDrawHitResultStruct b = ((g as GraphBase).MakeHitTest(point));
                    if (b.Result != HitResult.Nohit)
                    {
                        // IndexOf(g) equals i here, so GraphIndex can be passed straight to
                        // GetGraph, SelectGraph or DeleteGraph.
                        b.GraphIndex = _graphicsList.IndexOf(g);
                        return b;
                    }
                }
            }
            return new BraverenDrawHitResultStruct(){Result = HitResult.Nohit};
        }

        public void Draw(DrawingContext drawingContext)
        {
            foreach (Visual v in _graphicsList)
            {
                (v as GraphBase).Draw(drawingContext);
            }
        }

        public void Clear()
        {
            _graphicsList.Clear();
        }

        /// <summary>
        /// These two overrides make WPF render and hit-test _graphicsList instead of Children, and
        /// they must stay consistent with each other.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _graphicsList.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _graphicsList.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return _graphicsList[index];
        }
        
        /// <summary>
        /// Focusing and capturing first lets later move and up events reach this canvas even when
        /// the pointer leaves it; marking the down event handled stops it bubbling further.
        /// OnMouseUp releases the capture.
        /// </summary>
        protected virtual void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
            this.CaptureMouse();
            if (SourceMouseDown != null)
            {
                SourceMouseDown(sender, e);
            }
            e.Handled = true;
        }

        protected virtual void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (SourceMouseMove != null)
            {
                SourceMouseMove(sender, e);
            }
        }

        protected virtual void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            if (SourceMouseUp != null)
            {
                SourceMouseUp(sender, e);
            }
        }

        protected virtual void OnCanvasLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnCanvasUnLoaded(object sender, RoutedEventArgs e)
        {
        }
        
        /// <summary>
        /// Each graph is clipped to the canvas's current ActualWidth by ActualHeight, so anything
        /// drawn past the edges is hidden, and is then told the new size.
        /// </summary>
        protected virtual void ResizeGraphClipOnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            foreach (Visual v in _graphicsList)
            {
                (v as GraphBase).Clip = new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight));
                (v as GraphBase).OnDrawCanvasSizeChanged(sizeInfo);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Graph clips are updated before the base Canvas handles the size change.
            ResizeGraphClipOnRenderSizeChanged(sizeInfo);
            base.OnRenderSizeChanged(sizeInfo);
        }

        public bool CanMultiSelect
        {
            get{ return _bMultiSelect;}
            set { _bMultiSelect = value; }
        }

        public int GraphCount
        {
            get{ return _graphicsList.Count;}
        }
    }
    
    /// <summary>
    /// Holds a list of tools with at most one active by index, and routes the target's mouse events
    /// to it.
    /// </summary>
    public class DrawingToolsBase : UserControl, IDrawTools
    {
        protected List<DrawToolBase> _tools = new List<DrawToolBase>();
        /// <summary>
        /// -1 means no active tool; CurTool then returns null and the mouse handlers do nothing.
        /// </summary>
        protected int _curToolIndex = -1;
        private IDrawSource _drawTarget;

        public virtual IDrawSource DrawTarget
        {
            get { return _drawTarget; }
            // Detaching from the old target before attaching to the new one leaves the handlers on
            // just one source after each assignment, including assignments made by
            // BraverenDrawManager; assigning null detaches completely.
            set
            {
                if (_drawTarget != null)
                {
                    _drawTarget.SourceMouseDown -= OnTargetMouseDown;
                    _drawTarget.SourceMouseMove -= OnTargetMouseMove;
                    _drawTarget.SourceMouseUp -= OnTargetMouseUp;
                }
                _drawTarget = value;
                if (_drawTarget != null)
                {
                    _drawTarget.SourceMouseDown += OnTargetMouseDown;
                    _drawTarget.SourceMouseMove += OnTargetMouseMove;
                    _drawTarget.SourceMouseUp += OnTargetMouseUp;
                }
            }
        }

        public virtual DrawToolBase CurTool
        {
            get
            {
                if(_curToolIndex>=0&&_curToolIndex<_tools.Count)
                    return _tools[_curToolIndex];
                return null;
            }
        }

        /// <summary>
        /// Null when the target is an IDrawSource other than DrawingCanvasBase; the tool then
        /// receives null as its canvas.
        /// </summary>
        public virtual DrawingCanvasBase DrawCanvas
        {
            get { return DrawTarget as DrawingCanvasBase; }
        }

        public virtual void OnTargetMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CurTool != null)
                CurTool.OnMouseDown(DrawCanvas, e);
        }

        public virtual void OnTargetMouseMove(object sender, MouseEventArgs e)
        {
            if (CurTool != null)
                CurTool.OnMouseMove(DrawCanvas, e);
        }

        public virtual void OnTargetMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (CurTool != null)
                CurTool.OnMouseUp(DrawCanvas, e);
        }
    }
}
