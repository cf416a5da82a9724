/*
 * Declares a keyboard panel model that updates itself from settings through UpdateFromSettings.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
	public interface IKeyboardControlPanelModel : IModel, INotifyPropertyChanged
	{
		void UpdateFromSettings();
	}
}
