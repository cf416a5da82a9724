/*
 * Builds LayerListView instances and ranks itself a perfect match for models assignable to
 * LayerListModel and a mismatch for any other type; both methods ignore the hint.
 */
using System;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class LayerListViewFactory : IViewFactory
    {
         public IView Create(IModel model, MvViewHint hint)
         {
             return new LayerListView(model);
         }

         public MvRanking GetRanking(IModel model, MvViewHint hint)
         {
             Type t = model.GetType();
             if (typeof(LayerListModel).IsAssignableFrom(t) == false)
             {
                 return MvRanking.MisMatch;
             }
             return MvRanking.PerfectMatch;
         } 
    }
}
