/*
 * Shows the relink dialog for media that could not be found and returns the records the user
 * relinked, each mapped to a string. Calls from other threads are marshalled to the UI thread and
 * wait there, because the window must be built on it. The view for the relink model is hosted in
 * an owned borderless window and shut down once the modal dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using FS3 = Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	class CustomDialogMissingMediaProcessor : IMissingMediaProcessor
	{
		private readonly RelinkMissingMediaModel _relinkModel;
		
        public CustomDialogMissingMediaProcessor(RelinkMissingMediaModel relinkModel)
        {
            _relinkModel = relinkModel;
        }

		public IDictionary<FS3.DbRecord,string> Execute(IEnumerable<FS3.IDbObject> objects)
		{
			// Invoke blocks until the UI-thread call returns, so the original caller still
			// receives the dictionary.
			if (!Application.Current.Dispatcher.CheckAccess())
				return Application.Current.Dispatcher.Invoke((Func<IEnumerable<FS3.IDbObject>,IDictionary<FS3.DbRecord,string>>)Execute,objects) as IDictionary<FS3.DbRecord,string>;

			_relinkModel.AddMissingMedia(objects);

			IView view = ModelViewManager.GetView(_relinkModel, new MvViewHint(MvExpertLevel.Expert));
            Window window = new Window();

            // The RelinkModal view was to small and could not be resized.
            window.MinHeight = 600;
            window.MinWidth = 700;
            
            window.ShowInTaskbar = false;
            window.Owner = Application.Current.MainWindow;
            
            // Suppress the system title bar so the panel doesn't look like an application, but a simple modal window.
            window.WindowStyle = WindowStyle.None;

            // Allow resizing.
            window.ResizeMode = ResizeMode.CanResizeWithGrip;
            
            window.Content = view.UIElement;
			view.Initialize(new MVCInfo());
			window.ShowDialog();

			// The result is read from the model before the view is shut down.
			IDictionary<FS3.DbRecord,string> relinked = _relinkModel.RelinkedMediaObjects;
			view.Shutdown();
			return relinked;
		}
	}
}
