/*
 * Maps the hint configs "TrimEditor" and "TrimEditorTransport" to the editor and transport views.
 * GetRanking gives a perfect match only for ITrimEditorModel with one of those configs. Create
 * returns null for any other config, and the "as" cast turns a non-string config into null, which
 * matches neither.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TrimEditorViewFactory : IViewFactory
    {
        /// <summary>
        /// These entries mirror the cases handled in Create.
        /// </summary>
        private List<string> SupportedViews = new List<string> { 
            "TrimEditor", 
            "TrimEditorTransport" 
        }; 
        public IView Create(IModel model, MvViewHint hint)
        {
            string config = hint.config as string;
            switch (config)
            {
                case "TrimEditor":
                    return new TrimEditorView();
                case "TrimEditorTransport":
                    return new TrimEditorTransportView();
                default:
                    return null;
            }
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is ITrimEditorModel && SupportedViews.Contains(hint.config as string))
            {
                return MvRanking.PerfectMatch;
            }

            return MvRanking.MisMatch;
        }
    }
}
