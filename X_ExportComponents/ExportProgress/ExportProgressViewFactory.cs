using System;
using System.CodeDom.Compiler;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Export;

namespace Braveren.NGStudio.EditorComponents.Export.ExportProgress
{
  
    public class ExportProgressViewFactory : IViewFactory
    {
        #region IViewFactory Members
        /// <summary>
        /// Creates a <see cref="ExportProgressPreviewView"/> or <see cref="ExportPreviewView"/> view
        /// </summary>
        /// <param name="model">Model to create the view for</param>
        /// <param name="hint">View creation hint</param>
        /// <returns><see cref="IView"/> for given <paramref name="model"/> if such View could be constructed, null otherwise</returns>
        public IView Create(IModel model, MvViewHint hint)
        {
     
            IView result = null;

            // Any config other than these two names returns null, so the caller gets no view.
            if (System.Convert.ToString(hint.config) == "ExportProgressView")
            {
                result = new ExportProgressPreviewView();
            }
            else if (System.Convert.ToString(hint.config) == "ExportPreviewView")
            {
                result = new ExportPreviewView();
            }



            return result;

        }
        /// <summary>
        /// Gets ranking for given <paramref name="model"/> and <paramref name="hint"/> combination 
        /// </summary>
        /// <param name="model">Model to create the View for</param>
        /// <param name="hint">View creation hint</param>
        /// <returns><see cref="MvRanking"/> for given <paramref name="model"/> and <paramref name="hint"/> combination</returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
             
            // Only ExportProgressModel and its subclasses are ranked Good; any other model is
            // skipped.
            if (!typeof(ExportProgressModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.MisMatch;
            }
            else
            {
                return MvRanking.GoodMatch;
            }
            
        }
        #endregion

    }
}
