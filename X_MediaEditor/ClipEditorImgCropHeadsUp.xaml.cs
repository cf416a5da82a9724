/*
 * Heads-up panel for an image crop effect that switches the crop overlay between editing and
 * preview. SetImagePresenter binds the crop effect's parameters to the Inspector and hooks a click
 * on the image element. Entering preview disables the inspector and adds an info message to the
 * enclosing MediaEditorViewControl's content grid. It also listens for Escape on that control and
 * collapses the enclosing MediaEditorHeadsUp. Clicking the image, pressing Escape or pressing the
 * preview button again leaves preview and reverses those steps. Until SetImagePresenter succeeds,
 * _CropAdorner is null, so toggling does not touch the overlay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace MediaEditor
{
	/// <summary>
	/// Interaction logic for ClipEditorImgCropHeadsUp.xaml
	/// </summary>
	public partial class ClipEditorImgCropHeadsUp : UserControl
	{
		CropFrame _CropAdorner = null;
		Border _InfoBorder = null;
		public ClipEditorImgCropHeadsUp()
		{
			this.InitializeComponent();
		}

		public bool SetImagePresenter(
			UIElement ui_elem,
			CropFrame crop_overlay, ImageCrop crop_effect
			)
		{
			// These are cleared first, so a call that fails leaves no earlier adorner or parameter
			// list in place.
			_CropAdorner = null;
			Inspector.ItemsSource = null;

			if (       ui_elem == null
				||  crop_overlay == null
				||  crop_effect == null)
			{
				return false;
			}

			ImageCrop imgcrop = crop_effect as ImageCrop;
			if (imgcrop == null)
			{
				return	false;
			}

			Inspector.ItemsSource = imgcrop.Parameters;
			_CropAdorner = crop_overlay;

			// A handler is added on every successful call, so passing the same element twice makes
			// one click end preview twice.
			ui_elem.MouseLeftButtonDown += new MouseButtonEventHandler(OnImagePresenterClick);

			return	true;
		}

		private void PreviewClick(object sender, RoutedEventArgs e)
		{
			// A button State of 0 means not previewing, so this enters preview; any other state
			// leaves it.
			SetPreviewState((ImageEditorbnCropPreview.State) == 0);
		}

		private void OnImagePresenterClick(object sender, MouseButtonEventArgs e)
		{
			SetPreviewState(false);
		}

		private void OnParentPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				SetPreviewState(false);
				// The key is marked handled so Escape goes no further once it has ended preview.
				e.Handled = true;
			}
		}

		private void SetPreviewState(bool bPreview)
		{
			this.ImageEditorbnCropPreview.State = bPreview ? 1 : 0;
			if (_CropAdorner != null)
				_CropAdorner.ShowPreview = (this.ImageEditorbnCropPreview.State == 1);

			// The inspector is disabled while previewing.
			this.Inspector.IsEnabled = !bPreview;

			// This walks up the logical Parent chain until it reaches a MediaEditorViewControl or
			// an element that is not a FrameworkElement. With no such ancestor, only the button,
			// overlay and inspector change.
			DependencyObject dobj = this.Parent;
			while (!(dobj is MediaEditorViewControl) && dobj is FrameworkElement && dobj != null)   
				dobj = (dobj as FrameworkElement).Parent;

			if (!(dobj is MediaEditorViewControl))
				return;

			if (bPreview)
			{
				// The border is kept in _InfoBorder so the leave branch can remove this same
				// instance.
				_InfoBorder = new Border{ Style = (Style)Application.Current.Resources["Skin02_InfoBorder_Style"] };
				ResourceDictionary resDict = new ResourceDictionary();

				// The Escape message text comes from a resource dictionary loaded by pack URI from
				// the X_MediaEditor assembly.
				resDict.Source = new Uri("pack://application:,,,/X_MediaEditor;component/SubEditors/Image/ClipEditorImgCommands.xaml", UriKind.Absolute);

				var infoText = new TextBox { Style = (Style)Application.Current.Resources["Skin02_CenterdInfoTextBox_Style"], Text = (string)resDict["ImageEditorCropESCMessage"] };
				_InfoBorder.Child = infoText;
                (dobj as MediaEditorViewControl).MediaContentGrid.Children.Add(_InfoBorder);
				(dobj as MediaEditorViewControl).PreviewKeyDown += OnParentPreviewKeyDown;
				// Focusing the info text inside the parent routes keystrokes such as Escape
				// through the parent's PreviewKeyDown.
				FocusManager.SetFocusedElement(dobj, infoText);
			}
			else
			{
                (dobj as MediaEditorViewControl).MediaContentGrid.Children.Remove(_InfoBorder);
				_InfoBorder = null;
				(dobj as MediaEditorViewControl).PreviewKeyDown -= OnParentPreviewKeyDown;
			}

			// A second walk from this control's parent finds the hosting MediaEditorHeadsUp, which
			// is collapsed during preview and shown again afterwards.
			dobj = this.Parent;
			while ((!(dobj is MediaEditorHeadsUp) && dobj is FrameworkElement) && dobj != null)   
				dobj = (dobj as FrameworkElement).Parent;

			if (!(dobj is MediaEditorHeadsUp))
				return;

			(dobj as MediaEditorHeadsUp).Visibility = bPreview ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
