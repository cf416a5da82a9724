/*
 * Defines the contract for a drawing tool: a canvas passes itself together with its mouse down,
 * move and up events to the tool, and asks the tool to set the canvas cursor.
 */
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// 描画ツール基底クラス
	/// </summary>
	public abstract class DrawToolBase
	{
		#region コンストラクタ
		protected DrawToolBase()
		{
		}
		#endregion
		#region public メソッド
		public abstract void OnMouseDown(DrawingCanvasBase drawingCanvas, MouseButtonEventArgs e);
		public abstract void OnMouseMove(DrawingCanvasBase drawingCanvas, MouseEventArgs e);
		public abstract void OnMouseUp(DrawingCanvasBase drawingCanvas, MouseButtonEventArgs e);
		public abstract void SetCursor(DrawingCanvasBase drawingCanvas);
		#endregion
	}
}
