/*
 * Declares the export model around one document. It exposes the transformer service, the export
 * collection and the settings manager, and raises ExportDocumentChanged. It runs interpolation
 * actions and returns their outcome through a ref success flag.
 */
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IExportModel : Braveren.AppFramework.WPF.IModel, INotifyPropertyChanged, IPublicInterface
	{
		IDocument Document { get; set; }
		ITransformerService Exporter { get; }
		IExportCollection ExportCollection { get; }
		IExportSettingsManager ExportSettingsManager { get; }
		event System.EventHandler ExportDocumentChanged;
		void ExecuteInterpolationCommand(OperatorInterpolationAction[] actions, bool commit, ref bool success);
	}
}
