/*
 * Selects and drags shapes on a canvas. Mouse down hit-tests the point, selects the shape that was
 * hit, and remembers the hit result and the position. While the left button is held, mouse move
 * either shifts the whole shape or drags one of its handles by the offset since the last position.
 * Mouse up replaces the hit result with a default value.
 */
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// ポインタ（選択・移動）ツール
	/// </summary>
	public class DrawToolPointer : DrawToolBase
	{
		public DrawToolPointer () 
		{
		}

		/// <summary>
		/// Set on mouse down and read by every move until mouse up replaces it with a default
		/// value.
		/// </summary>
		private BraverenDrawHitResultStruct _hitResult;
		private System.Windows.Point _lastPoint;

		public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
		{
			if (DrawCanvas == null) {
				return;
			}

			System.Windows.Point point = e.GetPosition(DrawCanvas);
			_hitResult = DrawCanvas.MakeHitTest(point);

			if (_hitResult.Result == HitResult.Nohit) {
				return;
			}

			DrawCanvas.SelectGraph(_hitResult.GraphIndex);
			_lastPoint = point;
			DrawCanvas.CaptureMouse();
		}

		public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
		{
			if (DrawCanvas == null) {
				return;
			}
			if (e.LeftButton == MouseButtonState.Pressed) {
				System.Windows.Point point = e.GetPosition(DrawCanvas);

				GraphBase graph = DrawCanvas.GetGraph(_hitResult.GraphIndex);
				switch (_hitResult.Result) {
					case HitResult.Nohit:
					case HitResult.HitBorder:
						return;

					case HitResult.HitAnywhere:
						if (graph != null) {
							// Moves by the offset from the previous position: last (10,10) and now
							// (13,8) move the shape by (3,-2).
							graph.Move(point.X - _lastPoint.X, point.Y - _lastPoint.Y);
						}
						break;

					case HitResult.HitHandle:
						if (graph != null) {
							// The handle number is passed by ref, so the shape data can change
							// which handle is being dragged. The shape returned is stored back at
							// the same index.
							graph = graph.MoveHandleTo(point, ref _hitResult.HitHandleNumber);
							DrawCanvas.ReplaceGraph(graph, _hitResult.GraphIndex);
						}
						break;
				}
				_lastPoint = point;
			}
		}

		public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
		{
			_hitResult = new BraverenDrawHitResultStruct();
		}

		public override void SetCursor(DrawingCanvasBase DrawCanvas)
		{
			DrawCanvas.Cursor = Cursors.Arrow;
		}
	}
}
