using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace DesktopNS
{
	/// <summary>
	/// Carries the arguments for activating an editor; every field defaults to null or false.
	/// </summary>
	internal class EditorActivationInfo
	{
		public object objData = null;		// input data in the editor
		public string hint = null;			// hint string to help activating the editor
		public bool bModal = false;			// modal or not

		public IModel contextNavigationModel = null;
		public bool shutdownContextNavigationModel = false;

		public ICommandSequence ParentCommandSequence;

		public EditorActivationInfo()
		{
		}
	}

}
