/*
 * Backs a dialog that works through missing media one item at a time. The user browses a shell
 * folder, picks a file, and either relinks the current missing path to it or skips that path. Each
 * child item of the folder is wrapped in a ShellItemViewModel, whose missing-content state is
 * refreshed from the model on three occasions: when the folder is set, when items are added, and
 * when the model raises MissingMediaChanged. Each relink or skip advances the model, and once the
 * model has no current missing media the close callback is called with true.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Api=Braveren.NGStudio.Api;
using AssetDb = Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;
using Braveren.AppFramework.WPF.Shell;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	class RelinkMissingMediaViewModel : INotifyPropertyChanged
	{
		private readonly RelinkMissingMediaModel _model;
		private readonly Action<bool> _closeWindowAction;

		private ShellItemViewModel	_selectedFile;
		private ModelCommand		_relinkCommand;
		private ModelCommand		_skipCommand;
		private ShellFolder			_selectedFolder;
		private ObservableCollection<ShellItemViewModel> _itemsCollection = new ObservableCollection<ShellItemViewModel>();

		public event PropertyChangedEventHandler PropertyChanged;

		public RelinkMissingMediaViewModel( RelinkMissingMediaModel model, Action<bool> closeWindowAction )
		{
			_model = model;
			_closeWindowAction = closeWindowAction;

			_relinkCommand = new ModelCommand( RelinkCommandExecute, RelinkCommandCanExecute );
			// Skip is always enabled, while relink depends on the selected file.
			_skipCommand = new ModelCommand( SkipCommandExecute, ( obj ) => { return true; } );

			_model.MissingMediaChanged += OnMissingMediaChanged;
		}

		public ShellItemViewModel SelectedFile
		{
			get { return _selectedFile; }
			set
			{
				if ( _selectedFile == value ) return;

				_selectedFile = value;
				OnPropertyChanged( "SelectedFile" );
				// Relink availability depends on the selected file, so the command is told to
				// requery whenever the selection changes.
				_relinkCommand.OnCanExecuteChanged();
			}
		}

		public string MissedMediaPath
		{
			get { return _model.CurrentMissingMedia; }
		}

		public ICommand RelinkCommand
		{
			get { return _relinkCommand; }
		}

		public ICommand SkipCommand
		{
			get { return _skipCommand; }
		}

		public RelinkMissingMediaModel Model
		{
			get { return _model; }
		}

		public ShellFolder SelectedFolder
		{ 
			get { return _selectedFolder; }

			set
			{
				if ( _selectedFolder == value ) return;

				// Order matters: the unsubscribe reads SelectedFolder, so it has to run before the
				// field is replaced in order to detach from the old folder's collection.
				UnsibscribeItemsCollection();
				_selectedFolder = value;
				UpdateItemsCollection();
			}
		}

		public ObservableCollection<ShellItemViewModel> ItemsCollection
		{
			get { return _itemsCollection;}
		}

		void UpdateItemsCollection()
		{
			_itemsCollection.Clear();

			if ( null == SelectedFolder )
				return;

			// The wrappers are rebuilt from scratch, and each one gets its missing-content state
			// from the model straight away.
			foreach ( ShellItem shellItem in SelectedFolder.ChildItems )
			{
				ShellItemViewModel new_item = new ShellItemViewModel( shellItem );

				new_item.UpdateIsMissingContent( _model );

				_itemsCollection.Add( new_item );
			}

			// Subscribing after the fill keeps the initial items from being added twice.
			SelectedFolder.ChildItems.CollectionChanged += OnSourceCollectionChanged;
		}

		void OnSourceCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			// Only change events that carry NewItems add wrappers, and any other kind of change is
			// ignored here.
			if ( e.NewItems == null )
				return;

			foreach ( ShellItem shellItem in e.NewItems )
			{
				ShellItemViewModel new_item = new ShellItemViewModel( shellItem );

				new_item.UpdateIsMissingContent( _model );

				_itemsCollection.Add( new_item );
			}
		}

		void UnsibscribeItemsCollection()
		{
			if ( null != SelectedFolder )
				SelectedFolder.ChildItems.CollectionChanged -= OnSourceCollectionChanged;
		}

		void OnPropertyChanged( String name )
		{
			// Copying the handler to a local keeps it from going null between the check and the
			// call if a subscriber detaches.
			PropertyChangedEventHandler changeEvent = PropertyChanged;
			if ( changeEvent != null )
			{
				changeEvent( this, new PropertyChangedEventArgs( name ) );
			}
		}

		void OnMissingMediaChanged( object sender, EventArgs e )
		{
			// Every wrapper is re-evaluated because the model's missing state has changed.
			foreach ( ShellItemViewModel wrapper in ItemsCollection )
			{
				wrapper.UpdateIsMissingContent( _model );
			}

			OnPropertyChanged( "MissedMediaPath" );
			_relinkCommand.OnCanExecuteChanged();
		}

		bool RelinkCommandCanExecute( object parameter )
		{
			// A file can be relinked only when one is selected and its IsMissingContent flag is
			// set.
			return _selectedFile != null && _selectedFile.IsMissingContent;
		}

		void RelinkCommandExecute( object parameter )
		{
            Model.RelinkCurrentMedia(_selectedFile.Path);

			// A null CurrentMissingMedia means the model has nothing left to resolve, so the
			// dialog closes. Otherwise it stays open for the next item.
			if ( Model.CurrentMissingMedia == null )
			{
				_closeWindowAction( true );
			}
		}


		void SkipCommandExecute( object parameter )
		{
			Model.SkipCurrentMissingMedia();

			if ( Model.CurrentMissingMedia == null )
			{
				_closeWindowAction( true );
			}
		}
	}
}
