using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// The view of the DVD tool bar.
    /// </summary>
    public interface IDVDToolbarView : IView
    {
    }

    /// <summary>
    /// The chapter list of the DVD editor: the chapter track under the timeline. The editor hands
    /// it the timeline's element, over which chapters and buttons are dropped.
    /// </summary>
    public class DVDChapterListView : ControlView<ChapterTrackViewControl>, IDVDChapterListView
    {
        public DVDChapterListView()
            : base(new ChapterTrackViewControl())
        {
        }

        public override string ViewName
        {
            get { return "DVDChapterListView"; }
        }

        public FrameworkElement OverlayDropControl { set; private get; }
    }

    public class DVDChapterListViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new DVDChapterListView { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is DVDChapterListModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// The menu list of the DVD editor.
    /// </summary>
    public class DVDMenuListView : ControlView<DVDMenuListViewControl>
    {
        public DVDMenuListView(IModel model)
            : base(new DVDMenuListViewControl(model))
        {
            base.Model = model;
        }

        public override string ViewName
        {
            get { return "DVDMenuListView"; }
        }
    }

    public class DVDMenuListViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new DVDMenuListView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is DVDMenuListModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// The buttons of the selected menu over the menu preview.
    /// </summary>
    public class MenuOverlayView : ControlView<MenuOverlayViewControl>
    {
        public MenuOverlayView()
            : base(new MenuOverlayViewControl())
        {
        }

        public override string ViewName
        {
            get { return "MenuOverlayView"; }
        }
    }

    public class MenuOverlayViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new MenuOverlayView { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is MenuOverlayModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// The DVD menu preview ("DVDMenuPreview"), its transport ("DVDMenuTransport") and its inlay
    /// ("DVDInlay": the preview's inlay with the menu's buttons over it).
    /// </summary>
    public class DVDMenuPreviewFactory : IViewFactory
    {
        private static readonly List<string> SupportedViews = new List<string>()
        {
            "DVDMenuPreview",
            "DVDMenuTransport",
            "DVDInlay",
        };

        public IView Create(IModel model, MvViewHint hint)
        {
            switch (hint.config as string)
            {
                case "DVDMenuPreview":
                    return new DVDMenuPreviewView();
                case "DVDMenuTransport":
                    return new DVDMenuTransportView();
                case "DVDInlay":
                    return new DVDInlayView { Model = model };
            }
            return null;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if ((model is DVDMenuPreviewModel) && SupportedViews.Contains(hint.config as string))
            {
                return MvRanking.PerfectMatch;
            }
            return MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// The inlay of the DVD menu preview: the preview's own inlay, with the menu overlay on top.
    /// These two are its child views (not a view of each of the preview's nested models).
    /// </summary>
    internal class DVDInlayView : View
    {
        private Grid _grid = new Grid();

        public override FrameworkElement UIElement
        {
            get { return _grid; }
        }

        public override void CreateChildViews()
        {
            DVDMenuPreviewModel model = Model as DVDMenuPreviewModel;
            if (model == null)
            {
                return;
            }
            foreach (IView view in new[] { ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Expert, "Inlay")),
                                           ModelViewManager.GetView(model.MenuOverlayModel, default(MvViewHint)) })
            {
                if (view != null)
                {
                    AddNestedView(view);
                    _grid.Children.Add(view.UIElement);
                }
            }
        }
    }
}
