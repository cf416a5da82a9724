using System;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// When adding a scene or subclip we need to know about the database id of the new item.
	/// To do this we look in the medialibrary for an item with the same name. Items be added
	/// with same name as another, but they will be in different groups. The LastAddedRecordInfo
	/// holds the name and group path of the last item added and its database id.
	/// </summary>
	public class LastAddedRecordInfo
	{
		/// <summary>
		/// Matches the item that has both this Name and this GroupPath, because the same name can
		/// occur in different groups.
		/// </summary>
		public uint RecordId { get; set; }
		public string Name { get; set; }
		public string TreeModelName { get; set; }
        public string GroupPath { get; set; }
        public DateTime DateAdded { get; set; }
    }
}
