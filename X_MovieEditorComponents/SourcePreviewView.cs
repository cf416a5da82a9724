/*
 * Source-side preview view that puts an inlay, a ruler and a transport view around the preview
 * model. It turns drags from the inlay into copy drag-and-drop and chooses the message shown when
 * an asset can't be previewed. CreateChildViews asks ModelViewManager for each view with an Expert
 * hint and fills the inherited slots. Model property changes then update IsSourceSelected, the
 * dual-mode button and NoPreviewMessage. Cannot-preview messages are looked up by asset type and
 * cached.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

using Braveren.LocalizationTools;
using System.Collections.Generic;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class SourcePreviewView : GenericPreviewView, ISourcePreviewView
	{
        public SourcePreviewView()
		{
			_userControl = new GenericPreviewControl();
            // Fallback text for asset types that have no cannot-preview string of their own.
            _cannotPreviewGenericString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble");
        }

        public override void Shutdown()
        {
            // The drag data callback and the command are dropped before the base shutdown.
            GetSourcePreviewData = null;
            _insertToTimelineCommand = null;
            base.Shutdown();
        }

        public override String ViewName
		{
			get { return "SourcePreviewView"; }
		}

		// View override

		public override void CreateChildViews()
		{
			base.CreateChildViews();

			// The model is cast to IPreviewMediaPlayerModel without a check, so a model lacking
			// that interface throws once an inlay view exists. Drags on the inlay's element are
			// routed to OnDragManagerBeginDrag.
			IView inlayView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));

			if (inlayView != null)
			{
				AddNestedView(inlayView);
				InlayView = inlayView;

				((IPreviewMediaPlayerModel)GenericPreviewModel).EnableWavePreviewScrubZoom = false;

				_dragManager = new DragManager(inlayView.UIElement);

				_dragManager.BeginDrag += OnDragManagerBeginDrag;
			}

			IView transportRulerView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Timeline"));
			if (transportRulerView != null)
			{
				AddNestedView(transportRulerView);
				TransportRulerView = transportRulerView;
			}

			IView transportView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "SourceTransport"));
			if (transportView != null)
			{
				AddNestedView(transportView);
				TransportView = transportView;
			}

			// The base constructor sets transport parts visible, so after this they stay visible
			// only while an asset is loaded.
			IsTransportPartsVisible = IsTransportPartsVisible && IsSourceSelected;
		}

		// base class override

		public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnModelPropertyChanged(sender, e);
			switch (e.PropertyName)
			{
				case "IsDualMode":
					OnPropertyChanged("IsDualModeButtonVisible");
					break;
				// IsSourceSelected reads the model's IsAssetLoaded, so both the notification and
				// the transport visibility follow that property.
				case "IsAssetLoaded":
					OnPropertyChanged("IsSourceSelected");
					IsTransportPartsVisible = IsSourceSelected;
					break;
				case "DBAssetTypeName":
					// An empty asset type name shows the nothing-selected text; any other name
					// gets its type-specific cannot-preview message.
					if (this.Model is IPreviewModelAssetInfo)
					{
						string dbAssetTypeName = ((IPreviewModelAssetInfo) this.Model).DBAssetTypeName;
						if (string.IsNullOrEmpty(dbAssetTypeName))
						{
							NoPreviewMessage = NothingSelectedMessage;
						}
						else
						{
							NoPreviewMessage = GetCannotPreviewMessageFromDB(dbAssetTypeName);
						}
					}
					break;
			}
		}

		private void OnDragManagerBeginDrag(object sender, Braveren.AppFramework.WPF.DraggingEventArgs e)
		{
			// The data object is filled only by the GetSourcePreviewData callback; with no
			// callback the drag carries an empty object. Only copy is allowed, and the feedback is
			// built from the inlay's element.
			IDataObject dataObject = new DataObject();
			if (this.GetSourcePreviewData != null)
			{
				this.GetSourcePreviewData(dataObject);
			}
			e.DataObject = dataObject;
			e.AllowedEffects = DragDropEffects.Copy;
			e.DragFeedback = new DragFeedbackControl(InlayView.UIElement);
			e.MouseEventArgs.Handled = true;
		}

		// implementation of ISourcePreviewView

		public override bool IsSourcePartsVisible
		{
			get { return true; }
		}

		public override bool IsDualModeButtonVisible
		{
			get
			{
				IFeatureService featureService = this.GenericPreviewModel as IFeatureService;

				// The button shows only when the model offers IFeatureService, the dual-mode
				// feature is enabled and dual mode is not already on. The inherited setter still
				// stores a value that this getter ignores.
				if (featureService == null || featureService.IsFeatureEnabled[PixieFeatureenum.FeatureDualMode.ToString()] == false)
				{
					return false;
				}

				return GenericPreviewModel.IsDualMode == false;
			}
		}

		public override bool IsSourceSelected
		{
			get
			{
				// Always read from the model; the inherited setter's field has no effect here.
				return ((IPreviewMediaPlayerModel)GenericPreviewModel).IsAssetLoaded;
			}
		}

		public override String NothingSelectedMessage
		{
			get 
			{
				// Fetched once and cached; an empty result is looked up again on the next read.
				if(String.IsNullOrEmpty(_nothingString))
				{
					_nothingString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewNothingSelected");
				}
				return _nothingString; 
			}
		}

        /// <summary>
        /// Looks for a localized string whose key is the generic key plus "_" and the type name,
        /// and falls back to the generic text. Either result is cached, so a type already seen
        /// skips the localization lookups.
        /// </summary>
        private string GetCannotPreviewMessageFromDB(string DBAssetTypeName)
        {
            if (_cannotPreviewStringsMap.ContainsKey(DBAssetTypeName))
            {
                return _cannotPreviewStringsMap[DBAssetTypeName];
            }

            String cannotPreviewString = _cannotPreviewGenericString;
            if (LocalizationHelper.ContainsString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble_"+DBAssetTypeName))
            {
                cannotPreviewString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble_"+DBAssetTypeName);
            }
            
            _cannotPreviewStringsMap[DBAssetTypeName] = cannotPreviewString;
            return _cannotPreviewStringsMap[DBAssetTypeName];
        }

        public ICommand InsertToTimelineCommand
        {
            get
            {
                return _insertToTimelineCommand;
            }

            set
            {
                if(_insertToTimelineCommand != value)
                {
                    // Forwarding is skipped if TransportView is null or not an ISourceTransportView.
                    // The command is forwarded before the field is stored.
                    ISourceTransportView sourceTranportView = TransportView as ISourceTransportView;
                    if (sourceTranportView != null)
                    {
                        sourceTranportView.InsertToTimelineCommand = value;
                    }
                    _insertToTimelineCommand = value;
                    OnPropertyChanged("InsertToTimelineCommand");
                }
            }
        }
        /// <summary>
        /// Fills the drag data object when a drag starts from the inlay; null leaves the data
        /// empty.
        /// </summary>
        public Action<IDataObject> GetSourcePreviewData { get; set; }
        #region Non Public Members

        
        DragManager _dragManager;
        String _nothingString;
        String _cannotPreviewGenericString;
        /// <summary>
        /// Cannot-preview text for each asset type name already seen.
        /// </summary>
        Dictionary<String, String> _cannotPreviewStringsMap = new Dictionary<string, string>();
        ICommand _insertToTimelineCommand;

		#endregion Non Public Members
	}
}
