using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia;
using System;

namespace Braveren.NGStudio.Api
{
	// for various NG components to react to background import file operations
	public interface IMediaImportTracker : IPublicInterface
	{
		/// <summary>
		/// Read-only view of background imports, with events for start, progress and end and a way
		/// to cancel.
		/// </summary>
		bool IsImportActive { get; }
		/// <summary>
		/// Cancels the import that is running.
		/// </summary>
		void Cancel ();
		event EventHandler<ImportStatusEventArgs> ImportJobStarted;
        event EventHandler<ImportJobEndedEventArgs> ImportJobEnded;
		event EventHandler<ImportStatusEventArgs> ImportProgressChanged;
	}
}
