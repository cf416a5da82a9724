namespace Braveren.TaltaNia
{
	/// <summary>
	/// Explicit values, matching RenderMode in IDVDPlayee and IDVDPlayer.
	/// </summary>
	public enum IMGMode
	{
		Normal = 0,
		Edit = 1,
		Author = 2
	}

	/// <summary>
	/// Interface for plugins like a DVD menu plugin to know which IMGMode they are being rendered as.
	/// </summary>
	public interface IDVDPlayee
	{
		/// <summary>
		/// Write-only; the host pushes the mode in.
		/// </summary>
		IMGMode RenderMode { set; }

		/// <summary>
		/// Sets selected menu. 
		/// Possible values:
		/// 0: first selected menu
		/// 1: second selected menu
		/// ID number which refer to MenuLink Id.
		/// </summary>
		bool SetSelectedMenu(int ID);
	}

	/// <summary>
	/// Exposes the sequence shown on the display.
	/// </summary>
	public interface IEWPInputPlayee
	{
		ISequence DisplaySequence { get; }
	}
}
