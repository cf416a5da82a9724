/*
 * Base for a shape that draws itself as a WPF visual. Its geometry and handles live in a separate
 * data object. Containment, handle lookup, moves and handle drags are all forwarded to that
 * object, and a missing data object acts as an empty shape. Setting a visible property calls
 * RefreshDrawing, which reopens the visual's render context and calls Draw. Draw paints the
 * outline, plus a dot on each handle when the shape is selected and trackers are enabled, before
 * the context is closed. Subclasses supply hit testing, handle cursors and the response to canvas
 * resizing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// 基本図形　親抽象クラス
	/// </summary>
	public abstract class GraphBase : DrawingVisual
	{
		#region 定数
		/// <summary>
		/// Radius of each handle dot drawn by DrawTrackerPoint.
		/// </summary>
		protected const double _trackerRadius = 3;	//トラッカーの半径
		#endregion

		#region メンバー
		protected Color _graphicsObjectColor;	//図形の色
		protected double _graphicsLineWidth = 5;	//図形の線幅
		protected bool _selected;				//選択状態
		protected bool _bDrawTracker = true;	//トラッカーを表示するかどうか
		#endregion

		#region ブラシ（static)
		/// <summary>
		/// These brushes are static, so changing one affects every shape instance.
		/// </summary>
		protected static SolidColorBrush _externalBrugh = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));	//外吹き
		protected static SolidColorBrush _middleBrush  = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));	//中吹き
		protected static SolidColorBrush _internalBrush = new SolidColorBrush(Color.FromArgb(255, 239, 95, 39));	//内吹き
		protected static SolidColorBrush _clickBrush   = new SolidColorBrush(Color.FromArgb(255, 247, 171, 142));	//クリック吹き
		#endregion

		#region 抽象メソッド
		/// <summary>
		/// 当たり判定を行う
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public abstract BraverenDrawHitResultStruct MakeHitTest(Point point);

		/// <summary>
		/// 描画キャンバスのサイズ変更を通知する
		/// </summary>
		/// <param name="sizeInfo"></param>
		public abstract void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo);

		/// <summary>
		/// 番号指定されたハンドラのカーソルを返す。
		/// </summary>
		/// <param name="handleNumber"></param>
		/// <returns></returns>
		public abstract Cursor GetHandleCursor(int handleNumber);
		#endregion

		#region プロパティ
		/// <summary>
		/// 非表示にするかどうかを取得設定する
		/// </summary>
		public bool IsHide
		{
			get { return _isHide; }
			set
			{
				// Redraws only when the value really changes, while the other setters below redraw
				// on every assignment.
				if(_isHide != value) {
					_isHide = value;
					this.RefreshDrawing();
				}
			}
		}
		protected bool _isHide;

		/// <summary>
		/// 選択状態を取得設定する
		/// </summary>
		public bool IsSelected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				this.RefreshDrawing();
			}
		}
		
		/// <summary>
		/// 線幅を取得設定する
		/// </summary>
		public double LineWidth
		{
			get { return _graphicsLineWidth; }
			set
			{
				_graphicsLineWidth = value;
				this.RefreshDrawing();
			}
		}

		/// <summary>
		/// 色を取得設定する
		/// </summary>
		public Color ObjectColor
		{
			get { return _graphicsObjectColor; }
			set
			{
				_graphicsObjectColor = value;
				this.RefreshDrawing();
			}
		}
		
		/// <summary>
		/// トラッカーを表示するかどうかを取得設定する。
		/// </summary>
		public virtual bool EnableDrawTrcker{
			// Trackers show only when they are enabled and the shape is also selected, so the
			// setter's value alone does not make them appear.
			get{return _bDrawTracker &&  _selected;}
			set{ _bDrawTracker = value; this.RefreshDrawing();}
		}
		
		/// <summary>
		/// 当たり判定の幅を取得する。
		/// </summary>
		protected virtual double HitTestWidth
		{
			get { return 8; }
		}
		
		/// <summary>
		/// ハンドルサイズを取得する。
		/// </summary>
		protected virtual double HandleSize
		{
			get { return 12; }
		}
		#endregion

		#region GraphBaseのプロパティ
		/// <summary>
		/// 図形が持つデータ
		/// </summary>
		protected virtual GraphDataBase GraphData
		{
			get { return _graphData; }
			set
			{
				if(_graphData != value) {	//代入値が異なっていたら
					_graphData = value;
				}
			}
		}
		protected GraphDataBase _graphData;
		#endregion

		#region 仮想プロパティ
		/// <summary>
		/// ハンドラ数を返す
		/// </summary>
		public virtual int HandleCount
		{
			get {
				if(GraphData != null) {
					return GraphData.HandleCount;
				}
				else {
					return 0;
				}
			}
		}
		#endregion

		#region 仮想メソッド
		/// <summary>
		/// ポイントがこの図形に含まれるかを確認
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public virtual bool Contains(Point point)
		{
			if (GraphData == null) {
				return false;
			}

			return GraphData.Contains(point);
		}

		/// <summary>
		/// 番号指定されたハンドラの座標を返す。
		/// </summary>
		/// <param name="handleNumber"></param>
		/// <returns></returns>
		public virtual Point GetHandle(int handleNumber)
		{
			if (GraphData == null) {
				// With no data, every handle is at the origin (0,0).
				return new Point();
			}

			return GraphData.GetHandle(handleNumber);
		}

		/// <summary>
		/// 移動
		/// </summary>
		/// <param name="deltaX"></param>
		/// <param name="deltaY"></param>
		public virtual void Move(double deltaX, double deltaY)
		{
			if (GraphData == null) {
				return;
			}
			GraphData.Move(deltaX, deltaY);
		}

		/// <summary>
		/// ハンドラ番号を指定し、座標を変更する
		/// </summary>
		/// <param name="point"></param>
		/// <param name="handleNumber"></param>
		public virtual GraphBase MoveHandleTo(Point point, ref int handleNumber)
		{
			if (GraphData == null) {
				// Returns the same instance. An override may return a different shape, and the
				// pointer tool stores whatever is returned back into the canvas.
				return this;
			}

			GraphData.MoveHandleTo(point, ref handleNumber);
			return this;
		}

		/// <summary>
		/// WPF用の描画機能
		/// </summary>
		/// <param name="drawingContext"></param>
		public virtual void Draw(DrawingContext drawingContext)
		{
			DrawGraph(drawingContext);

			if (EnableDrawTrcker) {
				DrawTracker(drawingContext);
			}
		}
		
		/// <summary>
		/// トラッカー描画
		/// </summary>
		/// <param name="drawingContext"></param>
		public virtual void DrawTracker(DrawingContext drawingContext)
		{
			// Handle numbers are 1-based and run from 1 to HandleCount inclusive, matching the
			// data's GetHandle.
			for (int i = 1; i <= this.HandleCount; i++) {
				DrawTrackerPoint(drawingContext, GetHandle(i), _clickBrush);
			}
		}
		#endregion
		
		#region 保護された内部メソッド
		/// <summary>
		///  図形を描く
		/// </summary>
		/// <param name="drawingContext"></param>
		protected virtual void DrawGraph(DrawingContext drawingContext)
		{
			if (GraphData == null) {
				return;
			}

			// Only general polygon data is drawn here; any other data type draws nothing unless a
			// subclass overrides this method.
			if (GraphData is GraphData_GeneralPolygon) {
				DrawGraph_GeneralPolygon(drawingContext);
			}
		}

		protected virtual void DrawGraph_GeneralPolygon(DrawingContext drawingContext)
		{
			if (!(GraphData is GraphData_GeneralPolygon)) {
				return;
			}

			GraphData_GeneralPolygon graphData = GraphData as GraphData_GeneralPolygon;

			// The outline is stroked with a fixed 1-unit pen in the shared internal brush, and it
			// has no fill.
			var pen = new Pen(_internalBrush, 1); // 図形の線の設定
			var streamGeometry = new StreamGeometry(); // 図形の設定
			using (StreamGeometryContext context = streamGeometry.Open()) {
				// The first point starts a filled, closed figure, so the last point joins back to
				// it. An empty point list throws here.
				context.BeginFigure(graphData.List[0], true, true); // 最原点座標

				PointCollection points = new PointCollection();
				for (int i = 1; i < graphData.List.Count; i++) {
					points.Add(graphData.List[i]);
				}
				// Adds the remaining points as stroked segments with smooth joins. A one-point
				// list gives an empty segment collection.
				context.PolyLineTo(points, true, true);
			}

			drawingContext.DrawGeometry(null, pen, streamGeometry);
		}

		/// <summary>
		/// トラッカー描画のサブルーチン
		/// </summary>
		/// <param name="drawingContext"></param>
		/// <param name="center"></param>
		/// <param name="handleBrush"></param>
		protected void DrawTrackerPoint(DrawingContext drawingContext, Point center, SolidColorBrush handleBrush)
		{
			drawingContext.DrawEllipse(
				handleBrush,
				null,
				center,
				_trackerRadius, _trackerRadius);
		}

		/// <summary>
		/// 再描画指示
		/// </summary>
		public void RefreshDrawing()
		{
			// RenderOpen replaces the visual's previous content, so each refresh redraws the shape
			// from scratch.
			var drawingContext = RenderOpen(); // ビジュアル用描画オブジェクトを得る
			Draw(drawingContext);
			drawingContext.Close(); // ビジュアル用描画オブジェクトを閉じて、ビジュアルを再描画する
		}

		/// <summary>
		/// ハンドラ矩形を得る
		/// </summary>
		/// <param name="handleNumber"></param>
		/// <returns></returns>
		public Rect GetHandleRectangle(int handleNumber)
		{
			Point point = this.GetHandle(handleNumber);
			// Uses the larger of HandleSize and 1.1 times the line width. With the defaults of 12
			// and 5, w is max(12, 5.5) = 12, which gives a 12 by 12 square centred on the handle.
			double w = Math.Max(HandleSize, LineWidth * 1.1);
			return new Rect(point.X - w / 2, point.Y - w / 2, w, w);
		}
		#endregion
	}
}
