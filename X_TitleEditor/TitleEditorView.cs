/*
 * Builds the title editor's screen from one TitleEditorViewControl. The control is created when
 * the first non-null model is set. CreateChildViews then wires the fixed canvas items, the library
 * rows and pan-and-zoom, and places each nested view. Views of models that appear later are placed
 * through OnModelNestedModelAdded. So Model must be set before CreateChildViews, or that method
 * returns without placing anything. Shutdown releases the control.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;

namespace TitleEditorNS
{
    /// <summary>
    /// The title editor's view: a TitleEditorViewControl with the views of the model's nested
    /// models put into its panels (player on the canvas, attributes panel and colour picker
    /// floating over it, library beside it, toolbar, layer list and bottom bar below).
    /// </summary>
    public class TitleEditorView : EditorView
    {
        /// <summary>
        /// Null until a non-null model is set, and null again after Shutdown.
        /// </summary>
        private TitleEditorViewControl _userControl;

        public override string ViewName
        {
            get { return "TitleEditor"; }
        }

        public override string EstoreLink
        {
            get { return "Titles"; }
        }

        /// <summary>
        /// Null before the first model is set.
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override IModel Model
        {
            get { return base.Model; }
            // Only the first non-null model creates the control; setting another model later keeps
            // the same control.
            set
            {
                // The control binds to its DataContext, so it is made with the model.
                if (_userControl == null && value != null)
                    _userControl = new TitleEditorViewControl(value);
                base.Model = value;
            }
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();
            TitleEditorModel model = Model as TitleEditorModel;
            // Anything other than a TitleEditorModel, or a missing control, leaves the panels
            // empty.
            if (model == null || _userControl == null)
                return;

            _userControl.EditorCanvas.MainCanvas = _userControl.InlayGrid;
            // Only the first EditorCanvasItem already on the canvas gets the settings grid; with
            // none, the settings grid is not shown.
            EditorCanvasItem settingsItem = _userControl.EditorCanvas.CanvasItems.OfType<EditorCanvasItem>().FirstOrDefault();
            if (settingsItem != null)
                settingsItem.Content = _userControl.SettingsGrid;
            EditorCanvasItem colorPickerItem = new EditorCanvasItem { Content = _userControl.ColorPickerGrid };
            // The picker's item collapses and reappears as the model's IsColorPickerVisible
            // changes.
            colorPickerItem.SetBinding(System.Windows.UIElement.VisibilityProperty, new Binding("IsColorPickerVisible") { Source = model, Converter = new BooleanToVisibilityConverter() });
            _userControl.EditorCanvas.CanvasItems.Add(colorPickerItem);
            _userControl.LowerLibraryBorder.Child = _userControl.BrowserGrid;
            // Row 0 fits the lower library's height and row 1 takes the rest, which Place gives to
            // the rich library.
            _userControl.BrowserGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _userControl.BrowserGrid.RowDefinitions.Add(new RowDefinition());
            // Anything other than a PanAndZoomCalculator leaves PnZ null.
            if (model.PanZoomModel != null)
                _userControl.CanvasPnZ.PnZ = model.PanZoomModel.PnZCal as PanAndZoomCalculator;

            foreach (IView view in NestedViews)
                Place(view);
        }

        public override void OnModelNestedModelAdded(IModel model)
        {
            // The colour picker's model is made on first show, after the views.
            IView view = ModelViewManager.GetView(model, MvViewHint);
            // Models with no view for this hint are ignored.
            if (view == null)
                return;
            AddNestedView(view);
            view.Initialize(MVCInfo);
            Place(view);
        }

        /// <summary>
        /// Puts a nested view into the panel of its model's kind; views of other models stay out.
        /// </summary>
        private void Place(IView view)
        {
            FrameworkElement element = view.UIElement;
            // An element that already has a parent is skipped, so a view met by both
            // CreateChildViews and OnModelNestedModelAdded is added once.
            if (element == null || element.Parent != null)
                return;
            IModel model = view.Model;
            if (model is IIMGPlayerModel)
                _userControl.InlayGrid.Children.Add(element);
            else if (model is IAttributesPanelModel)
                _userControl.SettingsGrid.Children.Add(element);
            else if (model is IColorPickerModel)
                _userControl.ColorPickerGrid.Children.Add(element);
            else if (model is ITitleLowerLibModel)
                _userControl.BrowserGrid.Children.Add(element);
            else if (model is IRichLibraryModel)
            {
                // Below the lower library, which stays in row 0.
                Grid.SetRow(element, 1);
                _userControl.BrowserGrid.Children.Add(element);
            }
            else if (model is ITitleToolbarModel)
                _userControl.ToolBar.Child = element;
            else if (model is ILayerListModel)
                _userControl.LayerListGrid.Children.Add(element);
            else if (model is IEditorBottomBarModel)
                _userControl.EditorBottomBar.Child = element;
        }

        public override void Shutdown()
        {
            base.Shutdown();
            if (_userControl != null)
            {
                // Clears the bindings set on the control itself, then drops it, so a later Model
                // set builds a fresh control.
                BindingOperations.ClearAllBindings(_userControl);
                _userControl.DataContext = null;
                _userControl = null;
            }
        }
    }
}
