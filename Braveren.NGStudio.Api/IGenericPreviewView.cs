/*
 * Declares a preview view that reports whether the source is selected and whether a dual-mode
 * button is visible.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
	public interface IGenericPreviewView : IView, INotifyPropertyChanged
	{
		bool IsSourceSelected {get;}
		bool IsDualModeButtonVisible { get; set; }
	}
}
