using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A view whose child views are created once: ModelViewManager creates them before it hands
    /// the view out.
    /// </summary>
    internal interface IChildViewsOnce
    {
        void EnsureChildViews();
    }

    /// <summary>
    /// Base of the views. A view shows one model through its UIElement; its nested views mirror
    /// the model's nested models. The child views are created once: ModelViewManager.GetView
    /// creates them (the callers read them at once), Initialize or a FindView those of a view
    /// made otherwise. Initialize then initializes every nested view, and Shutdown takes them
    /// down again.
    /// </summary>
    public abstract class View : IView, IChildViewsOnce
    {
        private readonly List<IView> _nestedViews = new List<IView>();
        private bool _childViewsCreated;
        private IModel _model;
        private MvViewHint _mvViewHint;
        private IView _parentView;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IView

        public virtual string ViewName
        {
            get { return GetType().Name; }
        }

        public virtual FrameworkElement UIElement
        {
            get { return null; }
        }

        /// <summary>
        /// The view listens to the model it shows: its property changes and nested model changes
        /// reach the OnModel... methods.
        /// </summary>
        public virtual IModel Model
        {
            get { return _model; }
            set
            {
                if (_model == value)
                {
                    return;
                }

                if (_model != null)
                {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                    _model.NestedModelAdded -= OnModelNestedModelAdded;
                    _model.NestedModelRemoved -= OnModelNestedModelRemoved;
                }

                _model = value;

                if (_model != null)
                {
                    _model.PropertyChanged += OnModelPropertyChanged;
                    _model.NestedModelAdded += OnModelNestedModelAdded;
                    _model.NestedModelRemoved += OnModelNestedModelRemoved;
                }
                OnPropertyChanged("Model");
            }
        }

        public MVCInfo MVCInfo { get; private set; }

        public MvViewHint MvViewHint
        {
            get { return _mvViewHint; }
            set
            {
                _mvViewHint = value;
                OnPropertyChanged("MvViewHint");
            }
        }

        public IView ParentView
        {
            get { return _parentView; }
            set
            {
                _parentView = value;
                OnPropertyChanged("ParentView");
            }
        }

        /// <summary>
        /// Creates the child views, unless they are there already, and then initializes every
        /// nested view.
        /// </summary>
        public virtual void Initialize(MVCInfo info)
        {
            MVCInfo = info;
            EnsureChildViews();

            foreach (IView view in new List<IView>(_nestedViews))
            {
                view.Initialize(info);
            }
        }

        /// <summary>
        /// Shuts the nested views down and stops listening to the model. The view keeps its model
        /// and its parent view.
        /// </summary>
        public virtual void Shutdown()
        {
            DeleteChildViews();

            if (_model != null)
            {
                _model.PropertyChanged -= OnModelPropertyChanged;
                _model.NestedModelAdded -= OnModelNestedModelAdded;
                _model.NestedModelRemoved -= OnModelNestedModelRemoved;
            }
        }

        public virtual void AddNestedView(IView view)
        {
            if (view == null || _nestedViews.Contains(view))
            {
                return;
            }

            _nestedViews.Add(view);
            view.ParentView = this;
            OnPropertyChanged("HasNestedViews");
        }

        public virtual void RemoveNestedView(IView view)
        {
            if (_nestedViews.Remove(view))
            {
                if (view.ParentView == this)
                {
                    view.ParentView = null;
                }
                OnPropertyChanged("HasNestedViews");
            }
        }

        public IList<IView> NestedViews
        {
            get { return _nestedViews; }
        }

        public bool HasNestedViews
        {
            get { return _nestedViews.Count > 0; }
        }

        /// <summary>
        /// Creates a view for each nested model of the model, with this view's hint.
        /// </summary>
        public virtual void CreateChildViews()
        {
            if (Model == null)
            {
                return;
            }

            foreach (IModel nestedModel in new List<IModel>(Model.NestedModels))
            {
                IView view = ModelViewManager.GetView(nestedModel, MvViewHint);
                if (view != null)
                {
                    AddNestedView(view);
                }
            }
        }

        void IChildViewsOnce.EnsureChildViews()
        {
            EnsureChildViews();
        }

        private void EnsureChildViews()
        {
            if (!_childViewsCreated)
            {
                _childViewsCreated = true;
                CreateChildViews();
            }
        }

        public virtual void DeleteChildViews()
        {
            foreach (IView view in new List<IView>(_nestedViews))
            {
                view.Shutdown();
                RemoveNestedView(view);
            }
        }

        public virtual FrameworkElement GetElementByName(string name)
        {
            FrameworkElement element = UIElement;
            if (element == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (element.Name == name)
            {
                return element;
            }
            return element.FindName(name) as FrameworkElement;
        }

        public virtual bool Configure(MvViewHint hint)
        {
            MvViewHint = hint;
            return true;
        }

        /// <summary>
        /// Puts the element into the named panel, content control or decorator of this view.
        /// </summary>
        public virtual bool Inject(FrameworkElement element, string target)
        {
            FrameworkElement host = GetElementByName(target);
            if (host is Panel)
            {
                ((Panel)host).Children.Add(element);
                return true;
            }
            if (host is ContentControl)
            {
                ((ContentControl)host).Content = element;
                return true;
            }
            if (host is Decorator)
            {
                ((Decorator)host).Child = element;
                return true;
            }
            return false;
        }

        public IView FindRootView()
        {
            IView root = this;
            while (root.ParentView != null)
            {
                root = root.ParentView;
            }
            return root;
        }

        public IView FindView(string toSearchFor)
        {
            return FindView(toSearchFor, true, null, 0);
        }

        public IView FindView(string toSearchFor, bool bRecurse)
        {
            return FindView(toSearchFor, bRecurse, null, 0);
        }

        public IView FindView(string toSearchFor, bool bRecurse, int index)
        {
            return FindView(toSearchFor, bRecurse, null, index);
        }

        /// <summary>
        /// Returns the index-th nested view with the given name (and the given model, if one is
        /// given). The direct nested views come first; with bRecurse the views nested in them
        /// follow, each subtree in turn.
        /// </summary>
        public IView FindView(string toSearchFor, bool bRecurse, IModel model, int index)
        {
            EnsureChildViews();
            foreach (IView view in FindViews(this, toSearchFor, bRecurse))
            {
                if ((model == null || view.Model == model) && index-- == 0)
                {
                    return view;
                }
            }
            return null;
        }

        private static IEnumerable<IView> FindViews(IView parent, string toSearchFor, bool bRecurse)
        {
            List<IView> nestedViews = new List<IView>(parent.NestedViews);
            foreach (IView view in nestedViews)
            {
                if (view.ViewName == toSearchFor)
                {
                    yield return view;
                }
            }

            if (bRecurse)
            {
                foreach (IView view in nestedViews)
                {
                    foreach (IView found in FindViews(view, toSearchFor, true))
                    {
                        yield return found;
                    }
                }
            }
        }

        public IView FindParentView(Type toSearchFor)
        {
            if (toSearchFor == null)
            {
                return null;
            }

            for (IView view = ParentView; view != null; view = view.ParentView)
            {
                if (toSearchFor.IsInstanceOfType(view))
                {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the models nested in this view's model.
        /// </summary>
        public IModel FindModel(Type toSearchFor, bool bRecurse)
        {
            return FindModel(toSearchFor, bRecurse, 0);
        }

        public IModel FindModel(Type toSearchFor, bool bRecurse, int index)
        {
            return Model != null ? Model.FindModel(toSearchFor, bRecurse, index) : null;
        }

        /// <summary>
        /// Looks in this view's element, and with bRecurse in the nested views.
        /// </summary>
        public FrameworkElement FindElementByName(string name, bool bRecurse)
        {
            FrameworkElement element = GetElementByName(name);
            if (element != null || !bRecurse)
            {
                return element;
            }

            foreach (IView view in _nestedViews)
            {
                element = view.FindElementByName(name, true);
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }

        #endregion

        #region Model notifications

        public virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public virtual void OnModelNestedModelAdded(IModel model)
        {
        }

        /// <summary>
        /// The nested views that show the removed model are removed, then shut down: a view's
        /// shutdown may drop its element, which the removal still needs to find.
        /// </summary>
        public virtual void OnModelNestedModelRemoved(IModel model)
        {
            foreach (IView view in new List<IView>(_nestedViews))
            {
                if (view.Model == model)
                {
                    RemoveNestedView(view);
                    view.Shutdown();
                }
            }
        }

        #endregion
    }
}
