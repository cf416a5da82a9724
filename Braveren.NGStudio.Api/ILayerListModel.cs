/*
 * Declares a title layer list driven from outside. Its player model, transport, positions and
 * playing flag are write-only, Duration is read-only and MinimumMotionTime is read-write.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface ILayerListModel : IModel, INotifyPropertyChanged, IBaseTitleEditorModel
	{
		IIMGPlayerModel IMGPlayerModel {set;}
		ITransportModel Transport {set;}
		MTime Position {set;}
		MTime StartPos {set;}
		MTime EndPos {set;}
		MTime Duration { get;}
		bool IsPlaying {set;}

		double MinimumMotionTime { get; set; }
	}
}
