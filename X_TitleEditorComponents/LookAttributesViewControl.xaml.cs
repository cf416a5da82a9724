using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.TitleEditorComponents;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// Interaction logic for LookAttributesViewControl.xaml
    /// </summary>
    public partial class LookAttributesViewControl : UserControl
    {
        private LookAttributesModel _lookModel;

        public LookAttributesViewControl(IModel model)
        {
            // The DataContext is set before InitializeComponent and the handler is attached after
            // it, so the first sync happens through the explicit UpdateDataContext call below.
            DataContext = model;

            InitializeComponent();

            DataContextChanged += OnDataContextChanged;

            UpdateDataContext();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateDataContext();
        }

        void UpdateDataContext()
        {
            _lookModel = DataContext as LookAttributesModel;
            if (_lookModel == null)
                return;

            // Need this so updates will propgate to the view when nested model replaces it.
            //
            // Since we've created an ObjectDataProvider in the resource with the x:Key, "model", we can access
            // it here so we can fix its dependency on the data context.
            var objectDataProvider = Resources["model"] as BraverenObjectDataProvider;
            if (objectDataProvider != null)
            {
                // The provider is pointed at the current model and refreshed so that bindings
                // through the "model" resource see a replacement model.
                objectDataProvider.ObjectInstance = _lookModel;
                objectDataProvider.Refresh();
            }
        }

        void OnLookNameTextBoxChanged(object sender, EditTextChangedEventArgs e)
        {
            if (_lookModel == null)
                return;

            EditTextControl textBox = sender as EditTextControl;
            _lookModel.RenameLookCommand(textBox.Text);
        }

        void OnDetailNameTextBoxChanged(object sender, EditTextChangedEventArgs e)
        {
            if (_lookModel == null)
                return;

            var origin = sender as FrameworkElement;
            var model = origin.DataContext as LookAttributesModel.Detail;
            if (model != null)
            {
                // An empty name is not applied; the displayed name is restored from the model
                // instead.
                if (string.IsNullOrEmpty(e.NewText))
                    model.RefreshDisplayName();
                else
                    _lookModel.RenameDetailCommand(e.NewText, model.ID);
            }
            
        }

        void OnLooksListBoxCanDrag(object sender, CanDragEventArgs e)
        {
            // Only drag from the header of an item, not the action site.
            // HACKHACK: Lame explicit name of uncle parent control dependency.
            if (VisualTree.FindParentName(e.MouseButtonEventArgs.OriginalSource as FrameworkElement, "HeaderSite") != null)
            {
                e.CanDrag = true;
            }
        }

        void OnLooksListBoxBeginDrag(object sender, DraggingEventArgs e)
        {
            var indices = new List<int>();
            // Only the single dragged item's index is carried, wrapped in a list; the drop
            // handlers read element 0.
            var index = LooksListBox.ItemContainerGenerator.IndexFromContainer(e.RelatedSource as DependencyObject);
            indices.Add(index);

            // Provide the identities and allow any effect to occur
            e.DataObject = new DataObject(DragDropFormats.IMGLookDetail, indices);
            e.AllowedEffects = DragDropEffects.All;
        }

        void OnLooksListBoxCanDrop(object sender, DropEventArgs e)
        {
            DragDropEffects dropEffects = DragDropEffects.None;

            if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.IMGLookDetail))
            {
                // Get dropped target index
                var index = LooksListBox.ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);

                // Get dragged item index
                var draggedLooks = e.DragEventArgs.Data.GetData(DragDropFormats.IMGLookDetail);
                var draggedIndex = (draggedLooks as IList<int>)[0];


                //
                // HACKHACK: Provide delicate visual feedback on what can be dropped where.
                // We want it to provide feedback if trying to insert onto the same index, but inappropriately
                //

                // This is an After drop.  Let the effect happen when it's moving after the dropped target index
                if (e.DropFlags == DropFlags.BelowChild)
                {
                    // For example, dragging index 3 and dropping after index 2 or 3 would leave it
                    // in place, so only targets above 3 or below 2 get an effect.
                    if (index > draggedIndex || index < (draggedIndex - 1))
                        dropEffects = DragDropEffects.All;
                }
                    // This is a Before drop.  We want to let the effect when it's moving before the dropped target index
                else if (e.DropFlags == DropFlags.AboveChild)
                {
                    // For example, dragging index 3 and dropping before index 3 or 4 would leave
                    // it in place, so only targets above 4 or below 3 get an effect.
                    if (index > (draggedIndex + 1) || index < draggedIndex)
                        dropEffects = DragDropEffects.All;
                }
            }

            // With no effect set, the drop is refused, which also covers data of any other format.
            e.DragEventArgs.Effects = dropEffects;
        }

        void OnLooksListBoxDropped(object sender, DropEventArgs e)
        {
            if (_lookModel == null)
                return;

            if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.IMGLookDetail))
            {
                // Get dropped target index
                var index = LooksListBox.ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);

                // Get dragged item index
                var draggedLooks = e.DragEventArgs.Data.GetData(DragDropFormats.IMGLookDetail);
                var draggedIndex = (draggedLooks as IList<int>)[0];

                // This is a Before drop 
                if (e.DropFlags == DropFlags.AboveChild)
                {
                    _lookModel.MoveDetailsCommand(draggedIndex, index, false);
                }
                    // This is an After drop 
                else if (e.DropFlags == DropFlags.BelowChild)
                {
                    _lookModel.MoveDetailsCommand(draggedIndex, index, true);
                }
            }
        }

        void OnDetailExpandedChanged(object sender, RoutedEventArgs e)
        {
            // The sender is used as an Expander; the expanded state is recorded per detail ID.
            Expander expander = sender as Expander;

            if (_lookModel == null)
                return;

            var model = expander.DataContext as LookAttributesModel.Detail;
            _lookModel.ExpandDetail(model.ID, expander.IsExpanded);
        }
    }
}
