/*
 * Base view for the preview panels: it exposes visibility flags, tooltip text and nested view
 * slots as bindable properties for a GenericPreviewControl. Subclasses create _userControl in
 * their constructor, and setting Model then makes this view the control's DataContext. Most flag
 * setters raise change notifications only when the value changes, while the three IView slots
 * notify on every set. CreateChildViews adds views for nested models that are neither player nor
 * transport models.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class GenericPreviewView : View, IGenericPreviewView
	{
		#region Non Public Members

		/// <summary>
		/// Must be assigned by the subclass constructor before Model is set, because the Model
		/// setter dereferences it.
		/// </summary>
		protected GenericPreviewControl _userControl;

		#endregion Non Public Members

		/// <summary>
		/// NothingSelectedMessage is virtual, so a subclass override runs here before the subclass
		/// constructor body has run. The player bar and transport parts start out visible.
		/// </summary>
		protected GenericPreviewView()
		{
			_noPreviewString = NothingSelectedMessage;

			_isPlayerBarVisible = true;
			_isTransportPartsVisible = true;
		}
		
		// IView implementation
		public override void CreateChildViews()
		{
			// Player and transport models are skipped. Every other nested model gets a view for
			// this view's own hint, and a null result is simply not added.
			foreach (Model nestedModel in Model.NestedModels)
			{
				var playerView = nestedModel as IBasePlayerModel;
				var transportView = nestedModel as ITransportModel;
				if (playerView == null && transportView == null)
				{
					IView nestedView = ModelViewManager.GetView(nestedModel, base.MvViewHint);
					if (nestedView != null)
						AddNestedView(nestedView);
				}
			}
		}

		public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnModelPropertyChanged(sender, e);
			// The tooltip getter reads the model's IsDualMode, so a change there must be
			// re-announced as DualModeToolTipText.
			switch (e.PropertyName)
			{
				case "IsDualMode":
					OnPropertyChanged("DualModeToolTipText");
					break;
			}
		}

		public override Braveren.AppFramework.WPF.IModel Model
		{
			get
			{
				return base.Model;
			}
			set
			{
				base.Model = value;
				// After the new model is stored, the control is bound to this view so its bindings
				// read the properties below. A null _userControl throws here.
				_userControl.DataContext = this;
			}
		}

		protected IGenericPreviewModel GenericPreviewModel
		{
			// Null whenever the model does not implement IGenericPreviewModel; callers below check
			// for that or cast.
			get { return Model as IGenericPreviewModel; }
		}

		// IView implementation

		public override String ViewName
		{
			get { return this.GetType().ToString(); }
		}

		public override System.Windows.FrameworkElement UIElement
		{
			get { return _userControl; }
		}

		/// <summary>
		/// These part flags are fixed at false here, and a subclass overrides the one that applies
		/// to it.
		/// </summary>
		public virtual bool IsSourcePartsVisible
		{
			get { return false; }
		}

		public virtual bool IsTimelinePartsVisible
		{
			get { return false; }
		}

		public virtual bool IsDvdMenuPartsVisible
		{
			get { return false; }
		}

		public virtual bool IsPlayerBarVisible
		{
			get { return _isPlayerBarVisible; }
			set
			{
				if (_isPlayerBarVisible != value)
				{
					_isPlayerBarVisible = value;
					OnPropertyChanged("IsPlayerBarVisible");
				}
			}
		}

		public virtual bool IsTransportPartsVisible
		{
			get { return _isTransportPartsVisible; }
			set
			{
				if (_isTransportPartsVisible != value)
				{
					_isTransportPartsVisible = value;
					OnPropertyChanged("IsTransportPartsVisible");
				}
			}
		}

		public virtual bool HideFullScreenButton
		{
			get { return _hideFullScreenButton; }
			set
			{
				if (_hideFullScreenButton != value)
				{
					_hideFullScreenButton = value;
					OnPropertyChanged("HideFullScreenButton");
				}
			}
		}
       
        public virtual bool ShowTrimModeButton
		{
            get { return _showTrimModeButton; }
            set
            {
                if (_showTrimModeButton != value)
                {
                    _showTrimModeButton = value;
                    OnPropertyChanged("ShowTrimModeButton");
                }
            }
        }

		public virtual bool IsTimeControlVisible
		{
			get { return true; }
		}

		public virtual bool IsMenuButtonVisible
		{
			get { return false; }
		}

		public virtual bool IsDualModeButtonVisible
		{
			get { return _isDualModeButtonVisible; }
			set
			{
				if (_isDualModeButtonVisible != value)
				{
					_isDualModeButtonVisible = value;
					OnPropertyChanged("IsDualModeButtonVisible");
				}
			}
		}

		public virtual bool IsSourceSelected
		{
			get { return _isSourceSelected; }
			set
			{
				if (_isSourceSelected != value)
				{
					_isSourceSelected = value;
					OnPropertyChanged("IsSourceSelected");
				}
			}
		}

		/// <summary>
		/// Empty by default. The constructor copies it into NoPreviewMessage as the initial text.
		/// </summary>
		public virtual string NothingSelectedMessage
		{
			get { return string.Empty; }
		}

		public string NoPreviewMessage
		{
			get { return _noPreviewString; }
			protected set
			{
				if (_noPreviewString != value)
				{
					_noPreviewString = value;
					OnPropertyChanged("NoPreviewMessage");
				}
			}
		}

		public virtual string DualModeToolTipText
		{
			get
			{
				// Without a preview model the tooltip is an empty string.
				if (this.GenericPreviewModel != null) //| sometimes we get null here
				{
					if (this.GenericPreviewModel.IsDualMode)
					{
						// Each translated text is fetched once and cached per mode. An empty
						// translation is looked up again on every read.
						if (string.IsNullOrEmpty(_dualModeToolTipText))
						{
							_dualModeToolTipText = Braveren.AppFramework.WPF.StringTranslator.GetString("MECNS.DualMode_Dual_ToolTipButtonText");															
						}
						return _dualModeToolTipText;
					}
					else 
					{
						if (string.IsNullOrEmpty(_notDualModeToolTipText))
						{
							_notDualModeToolTipText = Braveren.AppFramework.WPF.StringTranslator.GetString("MECNS.DualMode_NotDual_ToolTipButtonText");
						}
						return _notDualModeToolTipText;
					}
				}
				else
					return string.Empty;
				
			}
		}

		/// <summary>
		/// The three view slots notify on every set, even when the same view is assigned again.
		/// </summary>
		public virtual Braveren.AppFramework.WPF.IView InlayView
		{
			get { return _inlayView; }
			set
			{
				_inlayView = value;
				OnPropertyChanged("InlayView");
			}
		}

		public virtual Braveren.AppFramework.WPF.IView TransportRulerView
		{
			get { return _transportRulerView; }
			set
			{
				_transportRulerView = value;
				OnPropertyChanged("TransportRulerView");
			}
		}

		public virtual Braveren.AppFramework.WPF.IView TransportView
		{
			get { return _transportView; }
			set
			{
				_transportView = value;
				OnPropertyChanged("TransportView");
			}
		}


		#region Non Public Members
		
		bool _isPlayerBarVisible;
		bool _isTransportPartsVisible;
		protected bool _hideFullScreenButton;
        /// <summary>
        /// Unlike the other flags, the trim mode button is shown unless it is turned off.
        /// </summary>
        bool _showTrimModeButton = true;
		bool _isDualModeButtonVisible;
		bool _isSourceSelected;
		String _noPreviewString;
		string _dualModeToolTipText;
		string _notDualModeToolTipText;
		IView _inlayView;
		IView _transportRulerView;
		IView _transportView;

		#endregion Non Public Members
	}
}
