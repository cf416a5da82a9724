/*
 * Code-behind and helpers for a clip editor view. EaseIn animates an inlay grid from a given
 * screen rect to its own place while sliding a named border in the root view; when the grid has no
 * height yet, the start waits for the next arrange pass. Other handlers do several jobs: they copy
 * list resources into the model on load, close nested items on Escape, host an external settings
 * UI, and let the user drag a grip to change how many library rows are shown. A factory ranks this
 * view by model type and mode. A crop model serves as an overlay host. An abstract sub-editor view
 * finds its info panel and heads-up children after load and drives a caption editor and an info
 * player window from the panel's properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Collections;
using System.ComponentModel;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;


namespace MediaEditor
{


	//--------------------------------------------------------------------------
	/// <summary>
	/// base class for generated class (because of xaml -> generated c#) 
	/// </summary>
	public class ClipEditorVControlBase : UserControl
	{
		/// <summary>
		/// Owning view; every handler here checks it for null, so events before it is set do
		/// nothing.
		/// </summary>
		public ClipEditorVView	_View;

		//test for autoscale in 3D capsule
		public ClipEditorVControlBase()
		{
			// Thickness order is left, top, right, bottom; the 3D margin is 70 wider on each side
			// and 3 taller at the bottom.
			PnzFitMargin	= new Thickness(   180, 0, 180, 112);
			PnzFitMargin3D	= new Thickness(250, 0, 250, 115);
		}

		public Thickness PnzFitMargin
		{
			get;
			set;
		}

		public Thickness PnzFitMargin3D
		{
			get;
			set;
		}
	}


	/// <summary>
	/// view for editor to trim clips in EFFECT and trimming mode
	/// </summary>
	public partial class ClipEditorVControl : ClipEditorVControlBase, INotifyPropertyChanged
	{
		#region EASE IN

		/// <summary>
		/// Screen rect the inlay grid eases in from; when null, the grid transforms are left as
		/// they are.
		/// </summary>
		private Rect?				_MediaRect;
		/// <summary>
		/// When true, each storyboard is begun, then paused and seeked to zero, so only its first
		/// frame shows.
		/// </summary>
		private bool				_bInitOnly;
		/// <summary>
		/// Set by EaseIn when the grid is not yet arranged; ArrangeOverride uses it once.
		/// </summary>
		private bool				_bEaseInFromArrange;

		/// <summary>
		/// Pairs the element's top-left in screen coordinates with its layout size.
		/// </summary>
		private Rect GetScreenRect(FrameworkElement element)
		{
			Point pt0		= element.PointToScreen(new Point(0, 0));
			return new Rect(pt0.X, pt0.Y, element.ActualWidth, element.ActualHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			Size s = base.ArrangeOverride(finalSize);

			// The flag is cleared before starting, so the frequent arrange passes run the ease-in
			// once per EaseIn call.
			if (_bEaseInFromArrange)
			{
				_bEaseInFromArrange = false;
				StartEaseIn();
			}

			return (s);
		}

		/// <summary>
		/// Returns without effect if the OpeningStoryBoard resource or InlayGrid is missing; the
		/// root view animation runs only when the named border is found.
		/// </summary>
		private void StartEaseIn()
		{
			if (_View != null)
			{
				Border									 uiNotificationContainer= null;
				Storyboard			  openingStoryBoard= FindResource( "OpeningStoryBoard" ) as Storyboard;
				if (openingStoryBoard == null)			 return;
				FrameworkElement				  inlayGrid= this.InlayGrid;
				if (inlayGrid == null)					 return;


				IView pRoot	= _View.FindRootView();
				if (pRoot != null)
				{
					uiNotificationContainer				= pRoot.FindElementByName("ContextNavigationView", true) as Border;
					if (uiNotificationContainer != null)
					{
						TranslateTransform trans		= new TranslateTransform();
						uiNotificationContainer.RenderTransform
														= trans;

						// Holds the Y offset at 180 until 0.7 s, then moves it linearly to 0 by
						// 1.5 s, sliding the border back to its layout position.
						DoubleAnimationUsingKeyFrames da
														= new DoubleAnimationUsingKeyFrames();
						DoubleKeyFrameCollection frames	= new DoubleKeyFrameCollection();
						frames.Add(new DiscreteDoubleKeyFrame((double) 180.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))) );
						frames.Add(new DiscreteDoubleKeyFrame((double) 180.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.7))) );
						frames.Add(new LinearDoubleKeyFrame( (double) 0.0,    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.5))) );
						da.KeyFrames					= frames;
						// The animation targets by name, so the storyboard must begin on the root
						// element whose name scope holds the border.
						Storyboard.SetTargetName(da, uiNotificationContainer.Name);
						Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

						Storyboard sb					= new Storyboard();
						sb.Children.Add(da);

						// The true argument makes the storyboard controllable, which the Pause and
						// Seek calls below need.
						sb.Begin(pRoot.UIElement, true);
						if (_bInitOnly)
						{
							sb.Pause(pRoot.UIElement);
							sb.Seek (pRoot.UIElement, new TimeSpan(0), TimeSeekOrigin.BeginTime);
						}
					}
				}

				// Expects a TransformGroup with the scale at index 0 and the translate at index 1;
				// any other layout skips this step.
				TransformGroup tg = inlayGrid.RenderTransform as TransformGroup;
				if (tg != null)
				{
					ScaleTransform st		= tg.Children[0] as ScaleTransform;
					TranslateTransform tt	= tg.Children[1] as TranslateTransform;
					if (st != null && tt != null && _MediaRect != null)
					{
						Rect media			= _MediaRect.Value;
						Rect me				= GetScreenRect(inlayGrid);

						// Example: media at (100,50) size 400x300 and grid at (200,100) size
						// 800x600 give translate (-100,-50) and scale 0.5, so the grid starts over
						// the media rect.
						tt.X				= media.X - me.X;
						tt.Y				= media.Y - me.Y;
						st.ScaleX			= media.Width  / me.Width;
						st.ScaleY			= media.Height / me.Height;
					}
				}
					
				openingStoryBoard.Begin(this, true);
				if (_bInitOnly)
				{
					openingStoryBoard.Pause(this);
					openingStoryBoard.Seek (this, new TimeSpan(0), TimeSeekOrigin.BeginTime);
				}
			}
		
		}


		/// <summary>
		/// Stores the start rect and flag, then eases in now, or defers to ArrangeOverride while
		/// the grid height is still zero.
		/// </summary>
		public void EaseIn(Rect? MediaRect, bool bInitOnly, Int32 Delay)
		{
			_MediaRect				= MediaRect;
			_bInitOnly				= bInitOnly;

			if (InlayGrid.ActualHeight == 0)
			{	//wenn dieser code schon im LayoutPropertyChanged ausgefuehrt wird, ist noch nichts ge-arrange'd, somit die Hoehe im GetScreenRect 0
				_bEaseInFromArrange	=  true;
			}			
			else StartEaseIn();
		}
		#endregion


		//-----------------------------------------------------------------------
		//		INIT VIEW OBJECTS, DISPLAYED VARIABLES AND STORYBOARDS
		
		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			// Copies the lists into the model and rebuilds its categories. The Fx lists are read
			// from the second merged dictionary, so the dictionary order matters. A missing key
			// yields null through the as cast.
			if (_View != null && _View._FCModel != null)
			{
				_View._FCModel.KeyframeColorsPool		= Resources["KeyframedParametersColorsPool"]	as ArrayList;
				_View._FCModel.FxCategoriesList			= Resources.MergedDictionaries[1]["MediaEditor_Video_FxCategoriesList"] as ArrayList;
				_View._FCModel.FxCategoriesAddon		= Resources.MergedDictionaries[1]["MediaEditor_FxCategories_Addon"] as ArrayList;
				_View._FCModel.FxCategoriesMyEffectCompositions
														= Resources.MergedDictionaries[1]["MediaEditor_FxCategories_MyEffectComposition"] as ArrayList;
				_View._FCModel.FxTransitionsList		= Resources.MergedDictionaries[1]["MediaEditor_Video_FxTransitionsList"] as ArrayList;
				_View._FCModel.FxTransitionsAddon		= Resources.MergedDictionaries[1]["MediaEditor_FxTransitions_Addon"] as ArrayList;
				_View._FCModel.RebuildFxCategories();
			}
		}

		private void MainCanvasLoaded(object sender, RoutedEventArgs args)
		{
			HeadsUp.InitPosition(10.0);
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		public ClipEditorVView	TAU_View 
		{ 
			get { return _View; }
		}
		/// <summary>
		/// Looked up in the resources on each call, not in the visual tree; null if the key is
		/// absent or not a Grid.
		/// </summary>
		public Grid InlayGrid
		{
			get { return Resources["InlayGrid"] as Grid; }
		}


		//for FXLib overlay
		public Border EnhancePicons
		{
			get { return MainCanvas.Resources["EnhancePicons"] as Border; }
		}

		#region PROPERTY CHANGED NOTIFICATION

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string PropName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(PropName));
		}

		/// <summary>
		/// event for keyboard input... escape
		/// </summary>
		private void clipEditorVControl_KeyDown(object sender, KeyEventArgs e)
		{
			// Only Escape is handled. Handled is set only when a nested item closed, so otherwise
			// the key keeps routing.
			if (e.Key != Key.Escape)
				return;

			//close one cluster (if any are observed)
			if (MainCanvas.CloseTopNestedItem())
				e.Handled = true;		//if this was the most important cluster, consume.
		}

		#endregion

		#region MOUSE EVENTS FROM PREVIEW AREA
		private void preview_MouseDown(		object sender, MouseButtonEventArgs e)
		{
			// ClickCount above 1 covers double and later clicks, and each one flips the mode
			// again.
			if (e.ClickCount > 1 && _View != null && _View._FCModel != null)
			{	//doubleclick, toggle mode
				_View._FCModel.bVideoMode = !_View._FCModel.bVideoMode;
			}
		}
		#endregion

		#region OnInspectorDialogQuery
		/// <summary>
		/// Lends the SettingsExternalUIHolder resource to an inspector dialog. Create hands it
		/// over, shows it and sets the caption. Close empties, collapses and clears it. Other
		/// actions, or a missing holder, leave the query unhandled.
		/// </summary>
		private void OnInspectorDialogQuery(object sender, ParentControlQueryArgs e)
		{
			ContentControl	cc			= Resources["SettingsExternalUIHolder"] as ContentControl;
			if (cc != null)
			{
				switch(e.Action)
				{
					case ParentControlQueryAction.Create:
					{
						e.Host			= cc;
						cc.Visibility	= Visibility.Visible;
						InspectorDialogCaption
										= e.Caption;

						e.Handled		= true;
					}
					break;

					case ParentControlQueryAction.Close:
					{
						cc.Content		= null;
						cc.Visibility	= Visibility.Collapsed;
						InspectorDialogCaption
										= "";
						e.Handled		= true;
					}
					break;
				}
			}
		}

		//just to inform wpf we got a change 
		public string InspectorDialogCaption
		{
			get { return _InspectorDialogCaption; }
			// Raises PropertyChanged on every set, even when the value is unchanged.
			set { _InspectorDialogCaption = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("InspectorDialogCaption")); }
		}	private string _InspectorDialogCaption;


		/// <summary>
		/// showing or hiding a uiholder ... eventually clear it!
		/// </summary>
		private void OnUIHolderIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Content is cleared only once the holder is hidden, never while it is shown.
			if ((sender is UIElement) && (sender as UIElement).Visibility != Visibility.Visible)	//if not we could clear it while active
			{
				ContentControl cc = Resources["SettingsExternalUIHolder"] as ContentControl;
				if (cc != null)
				{
					cc.Content	= null;
				}
			}
		}
		#endregion

		private void EffectLib_MouseLeave(object sender, MouseEventArgs e)
		{
			if (_View != null && _View._FCModel != null) 
				_View._FCModel.OnEffectLibMouseLeave();
		}


		#region dragging the effectlibbar itself
		private Point	drag_startpos;
		/// <summary>
		/// Pixel distance the pointer must move past the grip before a row is added or removed.
		/// </summary>
		private int		drag_pixelsstep = 50;
		private int		drag_startrows;
		bool			drag_isdragging;

		private void EffectLibGrip_MouseLeftButtonDown(	object sender, MouseButtonEventArgs e)
		{
			if (_View != null && _View.V_LowerLibrary != null)
			{
				drag_startrows		= _View.V_LowerLibrary.VisibleRows;
				drag_startpos		= e.GetPosition(this.ucEffectLib);
				// The drag counts only if capture succeeded, so moves without capture are ignored.
				drag_isdragging		= (sender as UIElement).CaptureMouse();
			}
		}
		
		/// <summary>
		/// registrieren falls wir kein "mouseUp" mehr bekommen (error falls maustaste losgelassen wird ausserhalb des waehrend app-steuerung)
		/// </summary>
		private void ClipEditorVControl_LostMouseCapture(object sender, MouseEventArgs e)
		{
			drag_isdragging		= false;
		}

		private void EffectLibGrip_MouseLeftButtonUp(	object sender, MouseButtonEventArgs e)
		{
			(sender as UIElement).ReleaseMouseCapture();
			drag_isdragging		= false;
		}

		private void EffectLibGrip_MouseMove(object sender, MouseEventArgs e)
		{	
			if (drag_isdragging)
			{
				// Position is relative to the grip. Each move event beyond 50 px below adds one
				// row and each beyond 50 px above removes one. Example: Y=60 gives 3 to 4 rows;
				// Y=-60 gives 3 to 2, but 1 row stays 1.
				Point p	= e.GetPosition(sender as UIElement);
				if (p.Y > drag_pixelsstep )
				{
					if (_View != null && _View.V_LowerLibrary != null)
					{
						_View.V_LowerLibrary.VisibleRows += 1;
					}
				}
				else
				if (p.Y < -drag_pixelsstep)
				{
					if (	_View						!= null
						&&	_View.V_LowerLibrary		!= null
						&&	_View.V_LowerLibrary.VisibleRows >1	)
					_View.V_LowerLibrary.VisibleRows -= 1;
				}
			}
		}
		#endregion
	}


	//---------------------------------------------testcode for multiview-------------
	public class ClipEditorVViewFactory : 	IViewFactory
	{
		#region IViewFactory Members
		/// <summary>
		/// Ignores model and hint and returns a new view on each call.
		/// </summary>
		public IView Create(IModel model, MvViewHint hint)
		{
			return new ClipEditorVView();
		}

		/// <summary>
		/// Non-ClipEditorAVModel models are a mismatch. Video mode off, or a non-empty string
		/// config, is a partial match. Video mode with no such config is a good match.
		/// </summary>
		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (typeof(ClipEditorAVModel).IsAssignableFrom(model.GetType()) == false)
				return MvRanking.MisMatch;

			ClipEditorAVModel m	= model as ClipEditorAVModel;
			if (m.bVideoMode == false
				|| (hint.config is string && (string)hint.config != ""))
			return MvRanking.PartialMatch;
			else
			return MvRanking.GoodMatch;
		}


		#endregion
	}






	//--------------------------------------------------------------------------
	/// 
	/// <summary>
	/// model for cropping subeditor
	/// </summary>
	public class CropModel : IImageOperatorOvelayControlHost
	{
		#region Construction and destruction

		/// <summary>
		/// Keeps the calculator and adds the given crop as the first user operation.
		/// </summary>
		public CropModel(ImageCrop __crop, PanAndZoomCalculator __PnZ)
		{
			_PnZ		= __PnZ;
			_UserOperations.Add(__crop);
		}

		#endregion

		#region IImageOperatorOvelayControlHost Members

		public PanAndZoomCalculator PnZ
		{
			get { return _PnZ; }
		}	private PanAndZoomCalculator _PnZ;

		public Size OriginalImageSize
		{
			get { return PnZ.OriginalContentSize; }
		}


		/// <summary>
		/// Returns a zero rect; the two image properties below return null.
		/// </summary>
		public Rect PreviewCropRect
		{
			get { return new Rect(0, 0, 0, 0); }
		}


		public System.Windows.Media.Imaging.BitmapSource OriginalImage
		{
			get { return null; }
		}


		public ImageOperations UserOperations
		{
			get { return _UserOperations; }
		}	private ImageOperations _UserOperations				= new ImageOperations();


		public System.Windows.Media.Imaging.BitmapSource UserImage
		{
			get { return null; }
		}


		public Rect DisplayScreenRect
		{
			get { return _DisplayScreenRect; }
			set
			{
				// Raises the change only when the rect actually differs.
				if (value != _DisplayScreenRect)
				{
					_DisplayScreenRect = value;
					OnPropertyChanged("DisplayScreenRect");
				}
			}
		}	private Rect _DisplayScreenRect						= new Rect(0, 0, 0, 0);
		#endregion

		#region Implementation of INotifyPropertyChanged

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the property changed event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		#endregion

	}

	//-------------------------------------------------------
	public abstract class MediaEditorSubEditorView			: View,
																IMediaEditorSubEditorView
	{
		#region properties
		/// <summary>
		/// Null until InitSpecialChilds runs on the loaded element; same for HeadsUp.
		/// </summary>
		public virtual MediaEditorInfoPanel InfoPanel
		{
			get { return _InfoPanel; }
		}	MediaEditorInfoPanel	_InfoPanel;

		public virtual MediaEditorHeadsUp HeadsUp
		{
			get { return _HeadsUp; }
		}	MediaEditorHeadsUp		_HeadsUp;

		public virtual string HelpTopic
		{
			get
			{
				// Falls back to a fixed text when there is no UI element; HelpCaption does
				// likewise.
				if (UIElement != null)
					return Help.GetTopic(UIElement);
				return "not set";
			}
		}

		public virtual string HelpCaption
		{
			get
			{
				if (UIElement != null)
					return Help.GetHelpCaption(UIElement);
				return "Help";
			}
		}
		#endregion
		#region methods
		/// <summary>
		/// keystroke delegate from outside
		/// </summary>
		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="e">
		/// A <see cref="KeyEventArgs"/>
		/// </param>
		public virtual void KeyActivity(object sender, KeyEventArgs e)
		{
		}
		#endregion

		#region IView overrides
		/// <summary>
		/// hook into the wpf events
		/// </summary>
		/// <param name="info"></param>
		public override void Initialize(MVCInfo info)
		{
			// The base call comes first so UIElement is available. An element that is not yet
			// loaded gets the same child setup, focus and help steps from UIElementLoaded.
			base.Initialize (info);

			FrameworkElement fe	= UIElement;
			if (fe != null)
			{
				if (fe.IsLoaded == false)
				{
					fe.Loaded	+= new RoutedEventHandler(UIElementLoaded);
				}
				else
				{
					InitSpecialChilds(fe);

					Keyboard.Focus(fe);

					if (Help.HelpWindowVisible == true)
						Help.ShowF1Help(fe);
				}
			}
		}

		public override void Shutdown()
		{
			// Hides and unsubscribes the info panel, hides the info player window whether or not
			// it was shown, then shuts down the base.
			if (_InfoPanel != null)
			{
				_InfoPanel.ShowInfo		= false;
				_InfoPanel.PropertyChanged -= new PropertyChangedEventHandler(InfoPanelPropChanged);
			}

			InfoPlayerWindow.HideWindow();

			base.Shutdown();
		}
		#endregion

		private void UIElementLoaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement fel			= UIElement;
			if (fel != null)
			{
				// Unsubscribes so a later reload does not repeat the setup.
				fel.Loaded					-= new RoutedEventHandler(UIElementLoaded);
				InitSpecialChilds(fel);

				Keyboard.Focus(fel);

				if (Help.HelpWindowVisible == true)
					Help.ShowF1Help(fel);
			}
		}

		protected virtual void InitSpecialChilds(FrameworkElement fe)
		{
			_InfoPanel	= GetTypedChild<MediaEditorInfoPanel>(fe) as MediaEditorInfoPanel;
			if (_InfoPanel != null)
				_InfoPanel.PropertyChanged +=new PropertyChangedEventHandler(InfoPanelPropChanged);

			_HeadsUp	= GetTypedChild<MediaEditorHeadsUp>(fe) as MediaEditorHeadsUp;
		}

		/// <summary>
		/// Checks the start node, then all its direct logical children, then recurses into each
		/// child in order. Example: if child B matches and a grandchild under child A matches, B is
		/// returned because direct children are checked before any descent.
		/// </summary>
		private object GetTypedChild<T>(DependencyObject start)
		{
			if (start is T)
				return start;
		
			IEnumerable list			= LogicalTreeHelper.GetChildren(start);
			foreach (object o in list)
			{
				if (o is T)
					return o;
			}
			
			list						= LogicalTreeHelper.GetChildren(start);
			foreach (object o in list)
			{
				if (o is DependencyObject)
				{
					object child		= GetTypedChild<T>(o as DependencyObject);
					if (child != null)
						return child;
				}
			}
			return null;
		}

		private void InfoPanelPropChanged(object sender, PropertyChangedEventArgs e)
		{
			// ShowCaption on installs a new caption editor seeded from the model's DBCaption, and
			// its entered event writes the text back. Off sets ParameterUI to null.
			if (e.PropertyName == "ShowCaption" && _HeadsUp != null && _InfoPanel != null)
			{
				MediaEditorHeadsUpCaption caption = null;
				if (_InfoPanel.ShowCaption)
				{
					caption		 = new MediaEditorHeadsUpCaption();
					caption.Caption	= (Model as MediaEditorSubEditorModel).DBCaption;
					caption.CaptionEntered += new EventHandler(OnCaptionEntered);
				}
				_HeadsUp.ParameterUI = caption;
			}

			if (e.PropertyName == "ShowInfo" && _InfoPanel != null)
			{
				if (_InfoPanel.ShowInfo)
				{
					// Without an IEditorModel parent the handler returns and leaves the window
					// state unchanged.
					IEditorModel pEditorModel		= Model.ParentModel as IEditorModel;
					if (pEditorModel == null)					return;
					_info				= InfoPlayerWindow.EnsureVisible(pEditorModel.ContextNavigationModel, InfoPlayerMode.InfoPlayerAnchoredLidarMode);
					if (_info != null)
						_info.Closing	+= new System.ComponentModel.CancelEventHandler(OnInfoWindowClosing);
					_bInfoIsClosing		= false;
				}
				else
				{
					// When the window itself is closing, HideWindow is skipped and only the
					// Closing subscription is dropped.
					if (_bInfoIsClosing == false)
						InfoPlayerWindow.HideWindow();
					if (_info != null)
						_info.Closing	-= new System.ComponentModel.CancelEventHandler(OnInfoWindowClosing);
					_info				= null;
				}
			}
		}

		private InfoPlayerWindow _info;
		private bool			 _bInfoIsClosing;

		private void OnInfoWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The flag is set before ShowInfo goes false, because that change re-enters
			// InfoPanelPropChanged, which reads the flag.
			_bInfoIsClosing				= true;
			if (_InfoPanel != null)
				_InfoPanel.ShowInfo		= false;
		}
		
		private void OnCaptionEntered(object sender, EventArgs e)
		{
			MediaEditorHeadsUpCaption mc = sender as MediaEditorHeadsUpCaption;
			if (mc != null)
			{
				(Model as MediaEditorSubEditorModel).DBCaption	= mc.Caption;
			}
		}

		/// <summary>
		/// model property changed delegate
		/// </summary>
		protected virtual void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Enhancing hides the caption editor. SoloMode is copied into the first preview-mode
			// combo in the parent view's visual tree, only when the sender is a ClipEditorAVModel.
			if (e.PropertyName == "Enhancing")
			{
				if (_InfoPanel != null)
					_InfoPanel.ShowCaption 	= false;
			}
			else
			if (e.PropertyName == "SoloMode")
			{
				if 	(		ParentView		!= null 
						&&	ParentView.UIElement		!= null 
						&& sender			is ClipEditorAVModel	)
				{	EditorPreviewModeCombo epmc = VisualTree.FindChild<EditorPreviewModeCombo>(ParentView.UIElement);
					if (epmc != null)
						epmc.PreviewCompositingMode = (sender as ClipEditorAVModel).SoloMode;
				}
			}
		}
	}
}
