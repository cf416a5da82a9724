using System.ComponentModel;
using System.Windows.Input;

using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	class StereoscopicAttributesModel : BaseTitleEditorModel, IStereoscopicAttributesModel
	{
		private const double MaxRange = 100.0;
		private const double MinRange = -100.0;

		// Property Backer
		private ValuePropertyDouble _zPositionProperty;
		private bool _isViewEnabled;
		private bool _isDepthEnabled;
		private bool _isStereoscopic;
		private uint _inputId;

		private readonly ModelCommand _tieToStereoscopicPropertyCommand;

		/// <summary>
		/// ZPosition Property
		/// </summary>
		/// <returns></returns>
		public ValuePropertyDouble ZPositionProperty
		{
			get { return _zPositionProperty; }
			// Change notification is raised only while the view is enabled, so initialization does
			// not announce intermediate values.
			set 
			{
				_zPositionProperty = value;
				if (IsViewEnabled)
				{
					OnPropertyChanged("ZPositionProperty");
				}
			}
		}

		/// <summary>
		/// Whether the view is enabled or not
		/// </summary>
		/// <returns></returns>
		public bool IsViewEnabled
		{
			get { return _isViewEnabled; }
			set 
			{
				_isViewEnabled = value;
				OnPropertyChanged("IsViewEnabled");
			}
		}

		/// <summary>
		/// Whether depth is enabled or not
		/// </summary>
		/// <returns></returns>
		public bool IsDepthEnabled
		{
			get { return _isDepthEnabled; }
			set 
			{ 
				_isDepthEnabled = value;
				OnPropertyChanged("IsDepthEnabled");
			}
		}

		/// <summary>
		/// Whether or not the title is stereoscopic
		/// </summary>
		public bool IsStereoscopic
		{
			get { return _isStereoscopic; }
			set
			{
				_isStereoscopic = value;
				OnPropertyChanged("IsStereoscopic");
			}
		}

		/// <summary>
		/// ID of the video input
		/// </summary>
		private uint InputId
		{
			get { return _inputId; }
			set { _inputId = value; }
		}

		/// <summary>
		/// Default Constructor
		/// </summary>
		public StereoscopicAttributesModel()
		{
			var zPositionLexKeyString = StringTranslator.GetString("Braveren.NGStudio.EditorsComponents.TitleEditorComponents.TextDepth");

			ZPositionProperty = new ValuePropertyDouble("ZPositionProperty", zPositionLexKeyString, zPositionLexKeyString, MinRange, MaxRange, 0.0, 1.0, true, true, false, "", new ValuePropertyBase.ChangeEventHandler(OnZPositionPropertyChangeEvent));

			_tieToStereoscopicPropertyCommand = new ModelCommand(TieToStereoscopicPropertyCommandExecute, null);
		}

		/// <summary>
		/// Z-Position property was changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="propertyName"></param>
		private void OnZPositionPropertyChangeEvent(ValuePropertyBase sender, string propertyName)
		{
			if (propertyName != "Value" && propertyName != "Changing")
			{
				return;
			}

			if (IsViewEnabled)
			{
				UpdateSelectedTextDepth();
			}
		}

		/// <summary>
		/// The description for this model
		/// </summary>
		public override string Description
		{
			get { return "Stereoscopic Attributes Model"; }
		}

		protected override void ForceDocumentUpdate()
		{
			UpdateDocument();
		}

		/// <summary>
		/// Update the document
		/// </summary>
		private void UpdateDocument()
		{
			if (Adapter == null || Document == null)
			{
				return;
			}

			Document.Refresh();
		}

		public override void OnDocumentSet()
		{
		}

		public override void ResetModel()
		{
			IsViewEnabled = false;
		}

		public override void InitializeModel()
		{
			if (Adapter == null)
			{
				return;
			}

			// This value is overwritten right away by UpdateDepthVisibility, which also requires
			// the scene to be stereoscopic.
			IsDepthEnabled = (Adapter.Titler.GetSelectedObjectCount() == 1 && !Adapter.Titler.DoesSelectionIncludeNonTextLayerObject());
			IsStereoscopic = Adapter.Titler.GetSceneStereoscopic();

			UpdateDepthVisibility();

			// Needs to be last
			IsViewEnabled = true;
		}

		public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
		{
			base.OnTitleChangedUIThread(changedArgs);

			foreach (TitleChangedInfo value in changedArgs.ChangedObjectIds)
			{
				switch (value.type)
				{
					// Text Depth changed notifications
					case TitlerNotificationTypes.TextDepthChanged:
						{
							UpdateDepthVisibility();
						}
						break;
					case TitlerNotificationTypes.ParameterChange:
						{
							// The value is cleared before recomputing, so it stays false when the
							// adapter or titler is null.
							IsDepthEnabled = false;
							UpdateDepthVisibility();
							break;
						}
				}
			}
		}

		/// <summary>
		/// Convenience function to do background video mark-in
		/// </summary>
		/// <param name="TimeShift"></param>
		/// <param name="Simulate"></param>
		public void SetBackgroundVideoMarkInCommand(MTime TimeShift, bool Simulate)
		{
			if (Adapter == null)
			{
				return;
			}
			IMontageShiftInputCommand cmd = _cmdReg.CreateCommand<IMontageShiftInputCommand>();

			cmd.TimeShift = TimeShift;
			cmd.InputId = (int)InputId;
			cmd.TargetObjectId = Adapter.SourceID;
			cmd.Simulate = Simulate;

			if (true == Simulate)
			{
				// Simulated shifts run asynchronously, while committed ones run synchronously.
				CommandSequence.ExecuteAsync(cmd, null, null);
			}
			else
			{
				CommandSequence.Execute(cmd);
			}
		}

		/// <summary>
		/// Update the text depth based on a new value. This applies to the entire title not just one individual title layer.
		/// </summary>
		public void UpdateSelectedTextDepth()
		{
			if (Adapter == null)
			{
				return;
			}

			int iSceneId = Adapter.Titler.GetScene();

			var command = CreateTitleCommand<ISetDoubleParameterSceneCommand>();
			if (command == null)
			{
				return;
			}

			command.ObjectId = iSceneId;
			command.ParameterName = "PositionZ";
			command.ParameterValue = _zPositionProperty.Value;
			CommandSequence.Execute(command);
		}

		/// <summary>
		/// Update the depth visibility
		/// </summary>
		public void UpdateDepthVisibility()
		{
			if (Adapter != null && Adapter.Titler != null)
			{
				IsDepthEnabled = (Adapter.Titler.GetSelectedObjectCount() == 1 && !Adapter.Titler.DoesSelectionIncludeNonTextLayerObject()) && IsStereoscopic;

				if (IsDepthEnabled)
				{
					// Loading the depth raises a Value change. The view flag is cleared meanwhile
					// so the loaded value is not written back to the scene.
					bool wasViewEnabled = _isViewEnabled;
					_isViewEnabled = false;
					try
					{
						_zPositionProperty.Value = Adapter.Titler.GetTextLayerDepth();
					}
					finally
					{
						_isViewEnabled = wasViewEnabled;
					}
					ZPositionProperty = _zPositionProperty;
				}
			}
		}

		public ICommand TieToStereoscopicPropertyCommand
		{
			get { return _tieToStereoscopicPropertyCommand; }
		}

		/// <summary>
		/// Execute when the tie to stereoscopic property check box is checked
		/// </summary>
		/// <param name="parameter"></param>
		public void TieToStereoscopicPropertyCommandExecute(object parameter)
		{	
			if (Adapter == null)
			{
				return;
			}

			int iSceneId = Adapter.Titler.GetScene();

			var command = CreateTitleCommand<ISetBoolParameterSceneCommand>();
			if (command == null)
			{
				return;
			}

			command.ObjectId = iSceneId;
			command.ParameterName = "Stereoscopic";
			command.ParameterValue = IsStereoscopic;
			// Before initialization the change is only simulated and is not committed.
			command.Simulate = !IsViewEnabled;
			CommandSequence.Execute(command);

			UpdateDepthVisibility();
		}
	}
}
