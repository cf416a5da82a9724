using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// グラフデータ基底クラス
	/// </summary>
	public abstract class GraphDataBase
	{
		/// <summary>
		/// ハンドラ数を取得する。
		/// </summary>
		public abstract int HandleCount
		{
			get;
		}

		/// <summary>
		/// 含むかどうかを判定する。
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public abstract bool Contains(Point point);

		/// <summary>
		/// ハンドラ情報を返却する。
		/// </summary>
		/// <param name="handleNumber"></param>
		/// <returns></returns>
		public abstract Point GetHandle(int handleNumber);

		public abstract void Move(double deltaX, double deltaY);

		/// <summary>
		/// handleNumber is by reference so an implementation may change which handle the caller
		/// keeps dragging.
		/// </summary>
		public abstract void MoveHandleTo(Point point, ref int handleNumber);

		/// <summary>
		/// グラフデータ更新通知を呼び出す
		/// </summary>
		/// <param name="handlerNum"></param>
		protected void NotifyGraghDataChanged(int handlerNum)
		{
			// With no callback attached this does nothing.
			if (GraphDataChanged != null) {
				GraphDataChanged(this, handlerNum);
			}
		}
		/// <summary>
		/// This is a public delegate field rather than an event, so any holder can overwrite or
		/// invoke it directly.
		/// </summary>
		public GraphDataChangedEvnetHandler GraphDataChanged;
	}
}
