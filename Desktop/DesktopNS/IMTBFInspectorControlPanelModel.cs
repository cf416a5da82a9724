using Braveren.AppFramework;

namespace DesktopNS
{
	/// <summary>
	/// The MTBF inspector panel (starts, crashes, work time), as MTBFInspectorControlPanelModel
	/// publishes itself.
	/// </summary>
	public interface IMTBFInspectorControlPanelModel : IPublicInterface
	{
	}
}
