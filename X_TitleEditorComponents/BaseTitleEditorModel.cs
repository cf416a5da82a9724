using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Base Model classes for title editors
	/// </summary>
	public abstract class BaseTitleEditorModel : CommandEnabledModel, IPublicInterface, IBaseTitleEditorModel
	{
		// Define delegates to use when invoking useractions in TCC through the dispatcher
		protected delegate void OnDocumentChangedDelegate(IDocument Document, DocumentChangedEventArgs changedArgs);
		/// <summary>
		/// These delegates let Dispatcher.BeginInvoke marshal the change handlers onto the UI
		/// thread.
		/// </summary>
		protected delegate void OnTitleChangedDelegate(TitleChangedEventArgs changedArgs);

		private Dispatcher _appDispatcher;
		// Used to modify
		private IDocument _document;

		private bool _isMenuMode = false;

		// Reference to the command registry to allow us to create title commands.
		protected ICommandRegistry _cmdReg;

		// Complete in constructors for derived classes.
		// This is the external string that describes the derived class.  This appears in logging and debug output.
		public abstract String Description { get; }

		// Forces the derived class to update itself based on the current state of the Document
		protected abstract void ForceDocumentUpdate();
		// Called immediately after the document has been set.
		public abstract void OnDocumentSet();
		// Called on the model whenever the current Adapter changes or when the Document changes,
		// making sure that the model always sees a non-null Adapter *and* Document when performing its own
		// initialization.
		public abstract void InitializeModel();
		// Called on the model after the document has been detached, but before the new document has become attached.
		public abstract void ResetModel();

		// Lazy load here to make sure we have a dispatcher after the object has been created and has had its values set
		protected Dispatcher AppDispatcher 
		{ 
			// This is read lazily because Application.Current may not exist yet when the model is
			// constructed.
			get 
			{ 
				if (null == _appDispatcher)
				{
					_appDispatcher = Application.Current.Dispatcher;
				}

				return _appDispatcher;
			} 
		} 

		// Unhook document changes
		public void UnHookDocumentChanges()
		{
			if (Document != null)
			{
				Document.Changed -= new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
			}
		}

		// HookUp document changes
		public void HookDocumentChanges()
		{
			// Unhooking first keeps the handler from being attached twice. Event removal with an
			// equal delegate is a no-op when it is not attached.
			UnHookDocumentChanges();
			if (Document != null)
			{
				Document.Changed += new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
				ForceDocumentUpdate();
			}
		}

		// Property accessor for the Document used to modify the state of the Title Objects, via
		// commands.
		public IDocument Document
		{
			get { return _document; }
			// The order matters. Detach from the old document, assign, notify derived classes,
			// then reattach and initialize. OnDocumentSet is also called with null.
			set
			{
				if (_document != null)
				{
					_document.Changed -= new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
				}
                _document = value;
                OnDocumentSet();
				if (_document != null)
				{
					_document.Changed += new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
					TryInitializeModel();
				}
			}
		}

		// Calls the UI thread delegate when the document or title changes
		void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			// Early return if we got null for sender or dispatcher
			if (null == AppDispatcher || sender as IDocument == null)
			{
				return;
			}

			// The handler may fire on a non-UI thread. At Send priority the UI work runs ahead of
			// other queued dispatcher work.
			AppDispatcher.BeginInvoke(DispatcherPriority.Send, new OnDocumentChangedDelegate(OnDocumentChangedUIThread), sender as IDocument, e);
		}

		// This routine can be overloaded to intercept document changed events returned to the UI thread.
		public virtual void OnDocumentChangedUIThread(IDocument SenderDocument, DocumentChangedEventArgs changedArgs)
		{

		}

		// Property accessor for the current Adapter.  This allows the model to receive the state of the 
		// Titler so it can keep the Document consistent with it.
		public IIMGAdapterModel Adapter
		{
			get { return _adapter; }
			// This assumes Titler is non-null on every adapter assigned. TryInitializeModel runs
			// after OnAdapterSet, so derived setup is done before initialization.
			set
			{
				if (_adapter != null)
				{
					_adapter.Titler.Changed -= new EventHandler<TitleChangedEventArgs>(OnTitlerChanged);
				}
				_adapter = value;
				if (_adapter != null)
				{
					_adapter.Titler.Changed += new EventHandler<TitleChangedEventArgs>(OnTitlerChanged);
				}
				OnAdapterSet();
				TryInitializeModel();
			}
		}
		private IIMGAdapterModel _adapter;

		// Helper routine to ensure that the model is initialized after it has received both a Document and an Adapter.
		private void TryInitializeModel()
		{
			// We need both an Adapter and a Document to intialize ourselves.
			if (Adapter != null && Document != null)
			{
				InitializeModel();
			}
		}

		// Called on the derived model by the editor view model after the Adapter has been set.
		public virtual void OnAdapterSet()
		{

		}

		// This routine invokes the UI thread function OnTitleChangedUIThread after invoking the Dispatcher.
		void OnTitlerChanged(object sender, TitleChangedEventArgs e)
		{
			// Unlike document changes, this dispatches even when the dispatcher is null, which
			// would then throw.
			AppDispatcher.BeginInvoke(DispatcherPriority.Send, new OnTitleChangedDelegate(OnTitleChangedUIThread), e);
		}

		// This routine can be overloaded to intercept title changed events returned to the UI thread.
		public virtual void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
		{

		}

		// A second way of creating title commands that is Adapter independent.
		public T CreateTitleCommand<T>() where T : class, ITitleCommand
		{
			if (Adapter == null)
			{
				return (T)null;
			}

			T tiCommand = _cmdReg.CreateCommand<T>();
			tiCommand.SourceId = Adapter.SourceID;
			tiCommand.InstanceId = Adapter.IMGInstanceID;
			_canCancel = false;
			return tiCommand;
		}

        private bool _canCancel;

		public void AllowCancel()
		{
			_canCancel = true;
		}

		/// <summary>
		/// Only cancels when AllowCancel was called after the most recent CreateTitleCommand.
		/// </summary>
		public void CancelLastSimulationCommand()
		{
			if (_canCancel)
			{
				CommandSequence.CancelSimulation();
			}
		}

		public bool IsMenuMode
		{
			get { return _isMenuMode; }
			set
			{
				_isMenuMode = value;
				OnMenuModeChanged(_isMenuMode);
				this.OnPropertyChanged("IsMenuMode");
			}
		}

		// Called when the Menu is toggled
		protected virtual void OnMenuModeChanged(bool isMenuMode)
		{
		}

		public BaseTitleEditorModel()
		{
			_cmdReg = PublicInterface.Get<ICommandRegistry>();
		}

		/// <summary>
		/// If base shutdown refuses, nothing is detached. Document = null also calls OnDocumentSet
		/// with null.
		/// </summary>
		public override bool Shutdown()
		{
			if (!base.Shutdown())
			{
				return false;
			}

			if (_adapter != null)
			{
				_adapter.Titler.Changed -= new EventHandler<TitleChangedEventArgs>(OnTitlerChanged);
				_adapter = null;
			}

            if (_document != null)
            {
                _document.Changed -= new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
            }
            Document = null;

			return true;
		}

		public bool IsObjectLayerType(int ID)
		{
			if (Adapter == null)
			{
				return false;
			}

			return Adapter.Titler.IsObjectLayerType(ID);
		}

		// Feature enabled helpers
		public IPixieHelper IsFeatureEnabled
		{
			get
			{
				// The helper is resolved on first access and cached afterwards.
				return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>());
			}
		}
		private IPixieHelper _isFeatureEnabled;
	}
}
