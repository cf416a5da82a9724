using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Braveren.AppFramework;

namespace DesktopNS
{
	/// <summary>
	/// The program's statistics, published by the desktop as IStatistics: when the user was last
	/// active (the activities the windows report, the mouse moves, and Windows' last input), how
	/// long the program runs, how fast the mouse moves, and the free address space of the process.
	/// </summary>
	public class Statistics : IStatistics
	{
		/// <summary>
		/// The mouse statistics cover the moves of the last second.
		/// </summary>
		private const double MouseWindowMs = 1000;

		private readonly Stopwatch _clock = Stopwatch.StartNew();
		private readonly Dictionary<ActivityType, double> _lastActivity = new Dictionary<ActivityType, double>();
		private readonly Queue<MouseMove> _mouseMoves = new Queue<MouseMove>();
		private readonly object _lock = new object();

		private struct MouseMove
		{
			public double Time;
			public double Distance;
		}

		private bool _hasMousePosition;
		private double _mouseX;
		private double _mouseY;

		public string Description
		{
			get { return "Statistics"; }
		}

		public void ReportUptimeActivity(ActivityType type)
		{
			lock (_lock)
			{
				_lastActivity[type] = _clock.Elapsed.TotalMilliseconds;
			}
		}

		/// <summary>
		/// Milliseconds since the last activity of the type; double.MaxValue when there was none.
		/// Every activity in a window and Windows' last keyboard or mouse input count as user
		/// activity.
		/// </summary>
		public double GetLastActivity(ActivityType type)
		{
			double now = _clock.Elapsed.TotalMilliseconds;
			double since = double.MaxValue;
			lock (_lock)
			{
				foreach (KeyValuePair<ActivityType, double> activity in _lastActivity)
				{
					if (activity.Key == type || type == ActivityType.UserActivity)
					{
						since = Math.Min(since, now - activity.Value);
					}
				}
			}
			if (type == ActivityType.UserActivity)
			{
				since = Math.Min(since, SinceLastSystemInput());
			}
			return since;
		}

		/// <summary>
		/// Milliseconds since the process started.
		/// </summary>
		public double QueryUptime()
		{
			using (Process process = Process.GetCurrentProcess())
			{
				return (DateTime.Now - process.StartTime).TotalMilliseconds;
			}
		}

		/// <summary>
		/// A mouse move to the position (in screen units); the first position only sets the start.
		/// A mouse move is user activity.
		/// </summary>
		public void ReportMouseMove(double x, double y)
		{
			lock (_lock)
			{
				double now = _clock.Elapsed.TotalMilliseconds;
				_lastActivity[ActivityType.UserActivity] = now;
				if (_hasMousePosition)
				{
					double dx = x - _mouseX;
					double dy = y - _mouseY;
					_mouseMoves.Enqueue(new MouseMove { Time = now, Distance = Math.Sqrt(dx * dx + dy * dy) });
				}
				_hasMousePosition = true;
				_mouseX = x;
				_mouseY = y;
				DropOldMouseMoves(now);
			}
		}

		/// <summary>
		/// The distance the mouse moved over the last second and the number of moves it made in it.
		/// </summary>
		public void GetMouseStatistics(out double distance, out int movesPerSecond)
		{
			lock (_lock)
			{
				DropOldMouseMoves(_clock.Elapsed.TotalMilliseconds);
				distance = 0;
				foreach (MouseMove move in _mouseMoves)
				{
					distance += move.Distance;
				}
				movesPerSecond = _mouseMoves.Count;
			}
		}

		/// <summary>
		/// Raises the FlushCache public event, so that the holders of caches empty them.
		/// </summary>
		public void FlushCacheRequest(object hint)
		{
			FlushCache flush = PublicEvent.Get<FlushCache>();
			if (flush != null)
			{
				flush(hint);
			}
		}

		/// <summary>
		/// The free regions of the process's virtual address space (Windows' VirtualQuery): their
		/// total, their number and the largest.
		/// </summary>
		public MemoryInfo GetMemoryInfo()
		{
			MemoryInfo info = new MemoryInfo();
			MEMORY_BASIC_INFORMATION region;
			UIntPtr size = (UIntPtr)(uint)Marshal.SizeOf(typeof(MEMORY_BASIC_INFORMATION));
			ulong address = 0;
			while (VirtualQuery((UIntPtr)address, out region, size) != UIntPtr.Zero)
			{
				ulong regionSize = region.RegionSize.ToUInt64();
				if (region.State == MEM_FREE)
				{
					info.virtTotalFree += regionSize;
					info.virtFreeBlocks++;
					info.virtLargestBlock = Math.Max(info.virtLargestBlock, regionSize);
				}
				ulong next = region.BaseAddress.ToUInt64() + regionSize;
				if (regionSize == 0 || next <= address)
				{
					break;
				}
				address = next;
			}
			return info;
		}

		private void DropOldMouseMoves(double now)
		{
			while (_mouseMoves.Count > 0 && now - _mouseMoves.Peek().Time > MouseWindowMs)
			{
				_mouseMoves.Dequeue();
			}
		}

		/// <summary>
		/// Milliseconds since Windows' last keyboard or mouse input; double.MaxValue elsewhere.
		/// </summary>
		private static double SinceLastSystemInput()
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return double.MaxValue;
			}

			LASTINPUTINFO lastInput = new LASTINPUTINFO();
			lastInput.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));
			if (!GetLastInputInfo(ref lastInput))
			{
				return double.MaxValue;
			}
			return unchecked((uint)Environment.TickCount - lastInput.dwTime);
		}

		private const uint MEM_FREE = 0x10000;

		[StructLayout(LayoutKind.Sequential)]
		private struct MEMORY_BASIC_INFORMATION
		{
			public UIntPtr BaseAddress;
			public UIntPtr AllocationBase;
			public uint AllocationProtect;
			public UIntPtr RegionSize;
			public uint State;
			public uint Protect;
			public uint Type;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct LASTINPUTINFO
		{
			public uint cbSize;
			public uint dwTime;
		}

		[DllImport("kernel32.dll")]
		private static extern UIntPtr VirtualQuery(UIntPtr lpAddress, out MEMORY_BASIC_INFORMATION lpBuffer, UIntPtr dwLength);

		[DllImport("user32.dll")]
		private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
	}
}
