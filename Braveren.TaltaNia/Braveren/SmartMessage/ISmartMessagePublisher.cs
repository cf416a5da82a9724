namespace Braveren.SmartMessage
{
	// messages are given a type, they are prioritized according this type, the 
	// types depends on the application, we pre define these
	public enum MessageType
	{
		/// <summary>
		/// Values are implicit from 0 in declaration order.
		/// </summary>
		Update,			// to be updated
		Offer,			// is offered to you just in time
		Training,		// given to you, nobody told you
	}

	public enum MessageDisposition
	{
		/// <summary>
		/// Values are implicit from 0, so reordering changes them.
		/// </summary>
		View,			// view this message inside cutter
		Postpone,		// it's handled for now and I'll read it later
		Discard,		// don't bother me and just chuck it away
	}

}
