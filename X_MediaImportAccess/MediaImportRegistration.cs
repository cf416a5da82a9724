/*
 * Registers the media import extender with the application framework, declaring the services it
 * needs and the ones it publishes. Init loads its XAML resources and import commands and publishes
 * one import access object under both the access and tracker interfaces. When a background-job
 * display service exists, it also attaches a progress display to that object, and ShutDown
 * detaches it again.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio
{
	public class MediaImportRegistration: ExtenderRegistration 
	{
		private static string[] dependon = new string[] { 
			"IAssetDb",
			"IAssetDbImport",
			"IMediaManager",
			"IAssetWatcherService",
			"IBackgroundJobDisplay"
		};
		private static string[] publish = new string[] {
			"IMediaImportAccess",
			"IMediaImportTracker"
		};
		
		ImportProgressDisplay _importProgressDisplay;

		public override Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending = dependon;
			publishing = publish;
			return Error.NoError;
		}
		
		public override Error Init()
		{
			ResourceDictionary resDict = new ResourceDictionary();
			resDict.Source = new Uri("pack://application:,,,/X_MediaImportAccess;Component/Resources.xaml", UriKind.Absolute);
			Application.Current.Resources.MergedDictionaries.Add(resDict);
			ResourceDictionary commands = new ResourceDictionary();
			commands.Source = new Uri("pack://application:,,,/X_MediaImportAccess;Component/ImportCommands.xaml", UriKind.Absolute);
			// The command list is read from the loaded dictionary under the key ImportCommands and
			// registered with the ImportCommands type.
			CommandRegistry.AddCommands((ViewCommandList)commands["ImportCommands"], typeof(ImportCommands));
			var access = PublishAccess();

			IBackgroundJobDisplay bgDisplay = PublicInterface.Get<IBackgroundJobDisplay>();

			// Without a background-job display, imports run with no progress display and ShutDown
			// has nothing to detach.
			if ( bgDisplay != null )
				_importProgressDisplay = new ImportProgressDisplay(bgDisplay, access);

			return Error.NoError;
		}

		/// <summary>
		/// Creates the import access object and publishes it as the import access and tracker.
		/// </summary>
		public static IMediaImportTracker PublishAccess()
		{
			var access = new MediaImportAccess();
			// The same instance is published under both interfaces, so tracker events come from
			// the object that runs the jobs.
			PublicInterface.Publish<IMediaImportAccess>(access);
			PublicInterface.Publish<IMediaImportTracker>(access);
			return access;
		}

		public override Error ShutDown()
		{
			if ( _importProgressDisplay != null )
				_importProgressDisplay.Shutdown();

			return Error.NoError;
		}
	}
}
