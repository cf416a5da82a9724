using System;
using System.ComponentModel;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Follows the DataContext of an element as its model: the property-changed handler is moved
    /// from the old model to the new one, and ModelHandlerReleased, ModelHandlerInstalled and
    /// DataContextChanged tell the element about it. Init runs once per element type, from its
    /// static constructor.
    /// </summary>
    public class ModelChangeTracker<T> where T : FrameworkElement, IModelChangeTrackerTarget<T>
    {
        private static bool _isInitialized;

        private readonly T _target;
        private readonly PropertyChangedEventHandler _modelPropertyChanged;
        private object _model;

        public event EventHandler<EventArgs> ModelHandlerInstalled;
        public event EventHandler<EventArgs> ModelHandlerReleased;
        public event EventHandler<EventArgs> DataContextChanged;

        public static void Init()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            FrameworkElement.DataContextProperty.OverrideMetadata(typeof(T),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnDataContextChanged));
        }

        /// <summary>
        /// The handler may be null when the element only wants the events.
        /// </summary>
        public ModelChangeTracker(T target, PropertyChangedEventHandler modelPropertyChanged)
        {
            _target = target;
            _modelPropertyChanged = modelPropertyChanged;

            if (target.DataContext != null)
            {
                ChangeModel(target.DataContext);
            }
        }

        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The DataContext can change inside InitializeComponent, before the tracker exists.
            ModelChangeTracker<T> tracker = ((T)d).ChangeTracker;
            if (tracker != null)
            {
                tracker.ChangeModel(e.NewValue);
            }
        }

        private void ChangeModel(object newModel)
        {
            if (_model != null)
            {
                INotifyPropertyChanged oldModel = _model as INotifyPropertyChanged;
                if (oldModel != null && _modelPropertyChanged != null)
                {
                    oldModel.PropertyChanged -= _modelPropertyChanged;
                }
                _model = null;
                Raise(ModelHandlerReleased);
            }

            if (newModel != null)
            {
                _model = newModel;
                INotifyPropertyChanged model = newModel as INotifyPropertyChanged;
                if (model != null && _modelPropertyChanged != null)
                {
                    model.PropertyChanged += _modelPropertyChanged;
                }
                Raise(ModelHandlerInstalled);
            }

            Raise(DataContextChanged);
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
            {
                handler(_target, EventArgs.Empty);
            }
        }
    }
}
