/*
 * Declares a control that is initialized with a Win32 HwndSource and shut down with Shutdown.
 */
using System.Windows.Interop;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
	public interface IExportDeviceManagerCtrl : IPublicInterface
	{
		void Initialize(HwndSource hwndSource);

		void Shutdown();
	}
}
