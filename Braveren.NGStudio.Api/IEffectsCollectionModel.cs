/*
 * Declares a gallery of effects for one source image. OriginalImage is write-only, the observable
 * Effects list has a selected entry, and Previewing, SetPreviewSize and OriginalImagePreview cover
 * a sized preview.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
	public interface IEffectsCollectionModel : Braveren.AppFramework.WPF.IModel, INotifyPropertyChanged
	{
		BitmapSource OriginalImage { set; }

		ObservableCollection<IEffectItem> Effects { get; }
		IEffectItem SelectedEffect { get; set; }

		bool Previewing { get; set; }

		void SetPreviewSize(double dWidth, double dHeight);
		BitmapSource OriginalImagePreview { get; }
	}
}
