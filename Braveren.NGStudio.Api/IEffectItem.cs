/*
 * Declares one selectable effect entry. It has an operator id and preset id, a usage and category,
 * an amount and a parameter bag, and a preview bitmap. It holds a settable operator property,
 * takes new parameters through UpdateParameters, and can reset to default. It notifies through
 * property change and EffectParametersChanged.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IEffectItem : INotifyPropertyChanged
	{
		string Name { get; }

		OperatorId EffectID { get; }
		int PresetID { get; }

		EffectUsage Usage { get; }
		SourceCategories Category { get; }
		ValuePropertyDouble Amount { get; }
		ValuePropertyBag Parameters { get; }

		BitmapSource Preview { get; }

		IOperatorProperty EffectProperty { get; set; }
		bool IsActive { get; set; }

		event EffectParametersChangedEventHandler EffectParametersChanged;

		void UpdateParameters(IOperatorProperty iOperatorProperty);
		void ResetToDefault();
	}
}
