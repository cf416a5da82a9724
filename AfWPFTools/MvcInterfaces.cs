/*
 * Declares the model-view contracts. Models and views each form a tree through a parent reference
 * and a list of nested children, and both are initialized from an MVCInfo and shut down later. A
 * view reaches models through its Model property and the FindModel lookups. An IViewFactory takes
 * the same model and view hint both to report its MvRanking and to create the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public interface IModel : INotifyPropertyChanged
    {
        void Initialize(MVCInfo info);
        bool IsInitialized { get; }
        bool Shutdown();
        event ModelShuttingDownEventHandler ShuttingDown;
        IModel ParentModel { get; set; }
        MVCInfo MVCInfo { get; }
        IList<IModel> NestedModels { get; }
        bool HasNestedModels { get; }
        void AddNestedModel(IModel model);
        void RemoveNestedModel(IModel model);
        void NotifyNestedModelAdded(IModel model);
        void NotifyNestedModelRemoved(IModel model);
        event NestedModelAddedEventHandler NestedModelAdded;
        event NestedModelRemovedEventHandler NestedModelRemoved;
        IModel FindRootModel();
        /// <summary>
        /// The lookups search by Type, and the overloads differ only in whether a recursion flag
        /// and a match index are supplied.
        /// </summary>
        IModel FindParentModel(Type toSearchFor, bool bRecurse);
        IModel FindParentModel(Type toSearchFor);
        IModel FindModel(Type toSearchFor, bool bRecurse);
        IModel FindModel(Type toSearchFor, bool bRecurse, int index);
    }

    /// <summary>
    /// The self-referencing constraint requires T to be a FrameworkElement that implements this
    /// interface for itself, so ChangeTracker is typed to the concrete element class.
    /// </summary>
    public interface IModelChangeTrackerTarget<T> where T : FrameworkElement, IModelChangeTrackerTarget<T>
    {
        ModelChangeTracker<T> ChangeTracker { get; }
    }

    public interface IView : INotifyPropertyChanged
    {
        string ViewName { get; }
        FrameworkElement UIElement { get; }
        IModel Model { get; set; }
        MVCInfo MVCInfo { get; }
        MvViewHint MvViewHint { get; set; }
        IView ParentView { get; set; }
        void Initialize(MVCInfo info);
        void Shutdown();
        void AddNestedView(IView view);
        void RemoveNestedView(IView view);
        IList<IView> NestedViews { get; }
        bool HasNestedViews { get; }
        void CreateChildViews();
        void DeleteChildViews();
        FrameworkElement GetElementByName(string name);
        bool Configure(MvViewHint hint);
        bool Inject(FrameworkElement element, string target);
        IView FindRootView();
        IView FindView(string toSearchFor, bool bRecurse);
        IView FindView(string toSearchFor, bool bRecurse, int index);
        IView FindView(string toSearchFor, bool bRecurse, IModel model, int index);
        IView FindParentView(Type toSearchFor);
        IModel FindModel(Type toSearchFor, bool bRecurse);
        IModel FindModel(Type toSearchFor, bool bRecurse, int index);
        FrameworkElement FindElementByName(string name, bool bRecurse);
    }

    public interface IViewFactory
    {
        IView Create(IModel model, MvViewHint hint);
        /// <summary>
        /// This method takes the same model and hint as Create, so a caller can rank several
        /// factories for one pair before creating the view.
        /// </summary>
        MvRanking GetRanking(IModel model, MvViewHint hint);
    }
}
