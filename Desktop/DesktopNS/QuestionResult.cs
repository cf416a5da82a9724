namespace DesktopNS
{
	/// <summary>
	/// The answer of the repair message (RepairMsgControl.Result): none yet, continue, or continue
	/// opening the project that was being opened.
	/// </summary>
	public enum QuestionResult
	{
		None,
		Continue,
		ContinueOpening
	}
}
