/*
 * Holds a polygon as a list of vertices, and each vertex is a handle numbered from 1. Moving
 * shifts every vertex, while dragging a handle replaces one vertex and raises the data-changed
 * notification with that handle's number.
 */
using System.Collections.Generic;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	public class GraphData_GeneralPolygon : GraphDataBase
	{
		private List<Point> _list = new List<Point>();
		public List<Point> List 
		{ 
			get { return _list; } 
		}

		public GraphData_GeneralPolygon(List<Point> list)
		{
			_list = new List<Point>(list);
		}

		public override int HandleCount
		{
			get
			{
				return _list.Count;
			}
		}

		/// <summary>
		/// 任意の座標が多角形の内側にあるかどうか
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override bool Contains(Point point)
		{
			double vtxX = point.X;
			double vtxY = point.Y;

			bool res = false;
			// Ray casting: j trails i, so each pass tests the edge from vertex j to vertex i,
			// starting with the closing edge. An empty list returns false.
			int i = 0, j = _list.Count - 1;
			for(;i<_list.Count  ;++i) {
				double px = _list[i].X;
				double py = _list[i].Y;
				double qx = _list[j].X;
				double qy = _list[j].Y;

				//頂点と重なっているか                    
				if ((px == vtxX && py == vtxY) || (qx == vtxX && qy == vtxY)) {
					return true;
				}

				// Counting only edges that straddle the point's y keeps qy - py non-zero. For the
				// square (0,0),(4,0),(4,4),(0,4) and the point (2,2), the straddling edges cross
				// at x = 0 and x = 4. Only 4 lies right of 2, so there is one toggle and the
				// result is true.
				if ((py < vtxY && qy >= vtxY) || (py >= vtxY && qy < vtxY)) {
					double cx = px + (vtxY - py) * (qx - px) / (qy - py);
					if (cx == vtxX) {
						return true;
					}
					if (cx > vtxX) {
						res = !res;
					}
				}
				j = i;
			}

			return res;
		}

		/// <summary>
		/// 指定されたハンドラの座標を返す。
		/// </summary>
		/// <param name="handleNumber"></param>
		/// <returns></returns>
		public override Point GetHandle(int handleNumber)
		{
			// Handle numbers are 1-based, so 0 or a number above the vertex count throws.
			return _list[handleNumber - 1];
		}

		public override void Move(double deltaX, double deltaY)
		{
			for (int i = 0; i < _list.Count; i++) {
				_list[i] = new Point(_list[i].X + deltaX, _list[i].Y + deltaY);
			}
		}

		//座標の変更
		public override void MoveHandleTo(Point point, ref int handleNumber)
		{
			_list[handleNumber - 1] = point;
			NotifyGraghDataChanged(handleNumber);
		}
	}
}
