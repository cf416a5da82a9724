using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Base of the models. Models form a tree through ParentModel and NestedModels; Initialize and
    /// Shutdown walk that tree, and the Find methods search it.
    /// </summary>
    public class Model : IModel
    {
        private readonly List<IModel> _nestedModels = new List<IModel>();
        private IModel _parentModel;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Life cycle

        public event ModelShuttingDownEventHandler ShuttingDown;

        public MVCInfo MVCInfo { get; private set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Initializes this model and then every nested model that is not initialized yet.
        /// </summary>
        public virtual void Initialize(MVCInfo info)
        {
            MVCInfo = info;
            IsInitialized = true;

            foreach (IModel nestedModel in new List<IModel>(_nestedModels))
            {
                if (!nestedModel.IsInitialized)
                {
                    nestedModel.Initialize(info);
                }
            }
        }

        /// <summary>
        /// Shuts the nested models down, last one first, then raises ShuttingDown and leaves the
        /// parent. A nested model that refuses stops the shutdown and false is returned.
        /// </summary>
        public virtual bool Shutdown()
        {
            while (_nestedModels.Count > 0)
            {
                IModel nestedModel = _nestedModels[_nestedModels.Count - 1];
                if (!nestedModel.Shutdown())
                {
                    return false;
                }

                // A nested model that did not leave by itself is taken out here, so the loop
                // moves on.
                if (_nestedModels.Contains(nestedModel))
                {
                    RemoveNestedModel(nestedModel);
                }
            }

            RaiseShuttingDownEvent(new ModelShuttingDownEventArgs());
            IsInitialized = false;

            if (ParentModel != null)
            {
                ParentModel.RemoveNestedModel(this);
            }
            return true;
        }

        protected void RaiseShuttingDownEvent(ModelShuttingDownEventArgs args)
        {
            ModelShuttingDownEventHandler handler = ShuttingDown;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        #region Model tree

        public event NestedModelAddedEventHandler NestedModelAdded;
        public event NestedModelRemovedEventHandler NestedModelRemoved;

        public virtual IModel ParentModel
        {
            get { return _parentModel; }
            set
            {
                if (_parentModel != value)
                {
                    _parentModel = value;
                    OnPropertyChanged("ParentModel");
                }
            }
        }

        public IList<IModel> NestedModels
        {
            get { return _nestedModels; }
        }

        public bool HasNestedModels
        {
            get { return _nestedModels.Count > 0; }
        }

        /// <summary>
        /// Adds the model as the last nested model and makes this model its parent. A model that is
        /// nested already is not added twice.
        /// </summary>
        public virtual void AddNestedModel(IModel model)
        {
            if (model == null || _nestedModels.Contains(model))
            {
                return;
            }

            _nestedModels.Add(model);
            model.ParentModel = this;
            NotifyNestedModelAdded(model);
            OnPropertyChanged("HasNestedModels");
        }

        public virtual void RemoveNestedModel(IModel model)
        {
            if (!_nestedModels.Remove(model))
            {
                return;
            }

            if (model.ParentModel == this)
            {
                model.ParentModel = null;
            }
            NotifyNestedModelRemoved(model);
            OnPropertyChanged("HasNestedModels");
        }

        public virtual void NotifyNestedModelAdded(IModel model)
        {
            NestedModelAddedEventHandler handler = NestedModelAdded;
            if (handler != null)
            {
                handler(model);
            }
        }

        public virtual void NotifyNestedModelRemoved(IModel model)
        {
            NestedModelRemovedEventHandler handler = NestedModelRemoved;
            if (handler != null)
            {
                handler(model);
            }
        }

        #endregion

        #region Find

        public IModel FindRootModel()
        {
            IModel root = this;
            while (root.ParentModel != null)
            {
                root = root.ParentModel;
            }
            return root;
        }

        /// <summary>
        /// Looks at the parent, and with bRecurse at the parents above it, for a model of the given
        /// type (or one that derives from or implements it).
        /// </summary>
        public IModel FindParentModel(Type toSearchFor, bool bRecurse)
        {
            for (IModel parent = ParentModel; parent != null; parent = parent.ParentModel)
            {
                if (toSearchFor.IsInstanceOfType(parent))
                {
                    return parent;
                }
                if (!bRecurse)
                {
                    break;
                }
            }
            return null;
        }

        public IModel FindParentModel(Type toSearchFor)
        {
            return FindParentModel(toSearchFor, true);
        }

        public IModel FindModel(Type toSearchFor)
        {
            return FindModel(toSearchFor, true, 0);
        }

        public IModel FindModel(Type toSearchFor, bool bRecurse)
        {
            return FindModel(toSearchFor, bRecurse, 0);
        }

        /// <summary>
        /// Returns the index-th nested model of the given type. The direct nested models come
        /// first; with bRecurse the models nested in them follow, each subtree in turn.
        /// </summary>
        public IModel FindModel(Type toSearchFor, bool bRecurse, int index)
        {
            foreach (IModel model in FindModels(this, toSearchFor, bRecurse))
            {
                if (index-- == 0)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// The model itself when it is of the given type (or derives from or implements it), else
        /// the first model of that type nested in it, at any depth; null for no model.
        /// </summary>
        public static IModel FindModelFrom(IModel model, Type toSearchFor)
        {
            if (model == null || toSearchFor.IsInstanceOfType(model))
                return model;
            return model.FindModel(toSearchFor, true);
        }

        private static IEnumerable<IModel> FindModels(IModel parent, Type toSearchFor, bool bRecurse)
        {
            List<IModel> nestedModels = new List<IModel>(parent.NestedModels);
            foreach (IModel model in nestedModels)
            {
                if (toSearchFor.IsInstanceOfType(model))
                {
                    yield return model;
                }
            }

            if (bRecurse)
            {
                foreach (IModel model in nestedModels)
                {
                    foreach (IModel found in FindModels(model, toSearchFor, true))
                    {
                        yield return found;
                    }
                }
            }
        }

        #endregion
    }
}
