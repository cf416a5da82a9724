/*
 * Declares a marker list with a read-write seek target time, and a read-only marker item with an
 * index, start, duration, title, comment and int color. Both raise property change.
 */
using System.ComponentModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IMarkerList : INotifyPropertyChanged
	{
		MTime SeekToTime {get; set;}
	}

	public interface IMarkersListItem : INotifyPropertyChanged
	{
		int ItemIndex { get; }
		MTime StartTime { get; }
		string Title { get; }
		MTime Duration { get; }
		string Comment { get; }
		int MarkerColor { get; }
	}

}
