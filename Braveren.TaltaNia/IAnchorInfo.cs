/*
 * A read-only view of one anchor: its type, UIDs, linked name, position, selection, label and menu
 * sequence indices.
 */
namespace Braveren.TaltaNia
{
	public interface IAnchorInfo
	{
		eAnchorType AnchorType { get; }
		uint AnchorUID { get; }
		uint LinkUID { get; }
		string LinkName { get; }
		MTime Position { get; }
		bool IsSelected { get; }
		string Label { get; }
		uint MenuSequenceIndex { get; }
		bool MultipleMenuSequences { get; }
		uint ReturnMenuIndex { get; }
		uint ReturnMenuSequenceIndex { get; }
	}
}
