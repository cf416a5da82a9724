/*
 * Builds the source and timeline preview and transport views and tells the view manager how well
 * it fits a model. Create picks a view by the hint's name, and GetRanking checks the model type
 * and the same set of names.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class GenericPreviewFactory : IViewFactory
	{
		/// <summary>
		/// GetRanking uses this list to accept a hint, so it must hold the same names as the switch
		/// in Create.
		/// </summary>
		private static readonly List<string> SupportedViews = new List<string>()
		{
			"SourcePreview",
			"TimelinePreview",
			"SourceTransport", 
			"TimelineTransport"
		};

		public IView Create(IModel model, MvViewHint hint)
		{
			// A config that is not a string becomes null here, falls to the default case, and so
			// returns null.
			string hintTitle = hint.config as string;

			switch (hintTitle)
			{
				case "SourcePreview":
					return new SourcePreviewView();
				case "TimelinePreview":
					return new TimelinePreviewView();
				case "SourceTransport":
					return new SourceTransportView();
				case "TimelineTransport":
					return new TimelineTransportView();
				default:
					break;
			}
            
			return null;
		}

		/// <summary>
		/// Returns PartialMatch only when the model implements IGenericPreviewModel and the hint
		/// names a supported view. Any other model or name gets MisMatch.
		/// </summary>
		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			var genPreviewModel = model as IGenericPreviewModel;
			if (genPreviewModel != null && SupportedViews.Contains(hint.config as string))
			{
				return MvRanking.PartialMatch;
			}
			return MvRanking.MisMatch;
		}
	}
}
