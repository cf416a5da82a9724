/*
 * Creates a WPF bitmap whose pixels live in an anonymous shared-memory section. Code can write raw
 * pixels through RawData, using Stride bytes per row, and the InteropBitmap shows them. The
 * constructor creates the section, maps a writable view of it, and builds the bitmap over the same
 * section handle. Dispose or the finalizer unmaps the view and closes the section handle, once
 * only.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	public class IopBitmap : IDisposable
	{
		#region メンバ

		private InteropBitmap _IoBmp;
		private IntPtr _pRaw;
		private int _stride, _Width, _Height;
		private IntPtr _hFile;
		private bool _disposed;

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr CreateFileMapping(
		   IntPtr hFile,
		   IntPtr lpFileMappingAttributes,
		   uint flProtect,
		   uint dwMaximumSizeHigh,
		   uint dwMaximumSizeLow,
		   string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool CloseHandle(IntPtr hHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr MapViewOfFile(
			IntPtr hFileMappingObject,
			uint dwDesiredAccess,
			uint dwFileOffsetHigh,
			uint dwFileOffsetLow,
			uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool UnmapViewOfFile(IntPtr pBaseAddress);

		#endregion

		#region ctor/ dtor

		/// <summary>
		/// bAlpha picks 32-bit BGRA with alpha; otherwise the format is 32-bit BGR with an unused
		/// fourth byte.
		/// </summary>
		public IopBitmap(int pixelWidth, int pixelHeight, bool bAlpha)
			: this(pixelWidth, pixelHeight, bAlpha ? PixelFormats.Bgra32 : PixelFormats.Bgr32) { }

		#region 定数定義
		uint FILE_MAP_ALL_ACCESS = 0x000F001F;
		uint PAGE_READWRITE = 0x04;
		IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
		#endregion

		public IopBitmap(int pixelWidth, int pixelHeight, PixelFormat pf)
		{
			_Width = pixelWidth;
			_Height = pixelHeight;
			// Bytes per row round the bits up to whole bytes: 10 pixels at 24 bits is (240 + 7) /
			// 8 = 30 bytes.
			uint sz = (uint)((pixelWidth * pf.BitsPerPixel + 7) / 8) * (uint)pixelHeight;
			// The mapping is backed by the page file, not a disk file. The section is sized at stride
			// times height, so 100 x 50 pixels at 32 bits takes 20000 bytes.
			_hFile = CreateFileMapping(
							INVALID_HANDLE_VALUE, IntPtr.Zero, PAGE_READWRITE, 0, sz, null);
			_pRaw = MapViewOfFile(_hFile, FILE_MAP_ALL_ACCESS, 0, 0, sz);
			_stride = (pixelWidth * pf.BitsPerPixel + 7) / 8;
			_IoBmp = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(
							_hFile, pixelWidth, pixelHeight, pf, _stride, 0);
		}

		~IopBitmap()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool disposing)
		{
			// The flag makes repeated calls do nothing, and each handle is zeroed as it is
			// released.
			if (!_disposed) {
				if (_pRaw != IntPtr.Zero) {
					UnmapViewOfFile(_pRaw);
					_pRaw = IntPtr.Zero;
				}
				if (_hFile != IntPtr.Zero) {
					CloseHandle(_hFile);
					_hFile = IntPtr.Zero;
				}
				_disposed = true;
			}
		}
		#endregion

		#region प्रॉपर्टीज़

		public InteropBitmap IoBitmap { get { return _IoBmp; } }
		public IntPtr RawData { get { return _pRaw; } }
		public int Stride { get { return _stride; } }
		public int Width { get { return _Width; } }
		public int Height { get { return _Height; } }

		#endregion
	}
}
