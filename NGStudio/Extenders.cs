namespace NGStudio
{
	/// <summary>
	/// Every extender the program creates, as assembly-qualified type names: the start loads them
	/// as plug-ins, and several Registrations are internal classes. One line per Registration, in
	/// any order (ExtenderHost orders them by their dependencies); NGStudio.csproj references each
	/// project named here, so that its assembly lands beside the exe.
	/// </summary>
	public static class Extenders
	{
		public static readonly string[] TypeNames =
		{
			"Braveren.AppFramework.WPF.Skins.SkinPackagesRegistration, AfWPFTools",	// the skin system (ISkin) and the default and Elromex skin packages; first, as the skin clears the application's merged dictionaries
			"Braveren.NGStudio.HelpTools.HelpToolsExtenderRegistration, X_HelpTools",	// help and e-store commands, help resources, MTBF tracking; second, as the extenders after it read the linked tooltips' texts it merges
			"Braveren.TaltaNia.Registration, Braveren.TaltaNia",	// command registry, command sequence manager
			"EngineStandIn.EngineRegistration, EngineStandIn",	// stubs/Engine: the media engine's services (asset database, ...)
			"Braveren.TaltaNia.AssetWatcherService.AssetWatcherServiceRegistration, Braveren.TaltaNia.AssetWatcherService",	// asset watcher service, asset DB import
			"Braveren.TaltaNia.AssetWatcherService.AssetWatchersRegistration, Braveren.TaltaNia.AssetWatcherService",	// folder, sound effect, effect and DB entry watchers
			"Braveren.TaltaNia.AssetWatcherService.DbThumbnailCreatorRegistration, Braveren.TaltaNia.AssetWatcherService",	// thumbnail creator
			"Braveren.NGStudio.ElromexTools.EditorModelManager, X_ElromexTools",	// editor model manager
			"Braveren.NGStudio.ElromexTools.PixieHandlerRegistration, X_ElromexTools",	// licence features (Pixie), ElromexTools resources
			"Braveren.NGStudio.ElromexTools.ErrorHandlerRegistration, X_ElromexTools",	// error handler
			"Braveren.NGStudio.ElromexTools.FindWin32FontNamesRegistration, X_ElromexTools",	// Win32 font names
			"Braveren.NGStudio.EditorComponents.ControlPanelComponents.ControlPanelRegistration, X_ControlPanel",	// control panel (settings pages)
			"Braveren.NGStudio.EditorComponents.Util.EditorComponentsUtilRegistration, X_EditorComponentsUtil",	// pan/zoom, bottom bar, info player commands and strings
			"Braveren.NGStudio.EditorComponents.ClipEditorComponents.ClipEditorComponentsRegistration, X_ClipEditorComponents",	// clip editor components: the transport bar view
			"Braveren.NGStudio.EditorComponents.WatchFolderEditor.WatchFolderEditorComponentsRegistration, X_WatchFolderEditorComponents",	// watch folder editor (control panel page), sync conflicts
			"Braveren.NGStudio.MediaImportRegistration, X_MediaImportAccess",	// media import access and progress
			"Braveren.NGStudio.EditorComponents.MediaBrowser.MediaBrowserComponentsRegistration, X_MediaBrowserComponents",	// media library (browser, tagging, groups, missing media)
			"MontageEditor.MontageEditorRegistration, X_MontageEditor",	// montage editor (model and view factories, the library's montage filter)
			"Braveren.NGStudio.EditorComponents.Smart.SmartComponentsRegistration, X_SmartEditorComponents",	// smart movie / smart slideshow
			"WebServicesStandIn.WebServicesRegistration, WebServicesStandIn",	// stubs/WebServices: the cloud connector (never signed in), the upload sign-in (refused)
			"Braveren.NGStudio.EditorComponents.Export.ExportPlugin, X_ExportComponents",	// export (types, formats, presets, target drive, DVD burn, upload, progress)
			"Braveren.NGStudio.DevTools.DevToolsExtenderRegistration, X_DevTools",	// developer tools (test viewer, UI thread observer, sample library tool)
			"Braveren.NGStudio.Editors.SoundstageExtEditor.SoundstageExtEditorRegistration, X_SoundstageExtEditor",	// soundstage editor (extended): music of an outside provider
			"Braveren.NGStudio.Editors.SoundstageEditor.SoundstageEditorRegistration, X_SoundstageEditor",	// soundstage editor: songs of the soundstage's own providers
			"Braveren.NGStudio.Editors.InlayEditor.InlayEditorRegistration, InlayEditor",	// inlay editor: the view of the inlay window
			"Braveren.NGStudio.EditorComponents.MovieEditorComponents.MovieEditorComponentsRegistration, X_MovieEditorComponents",	// timeline, storyline, navigator, trim editor, previews (models, views, commands, clip control register)
			"Braveren.NGStudio.EditorComponents.MovieEditorComponents.VoiceOverRegistration, X_MovieEditorComponents",	// voice-over model and view
			"Braveren.NGStudio.EditorComponents.MovieEditorComponents.BasicClipControlRegister, X_MovieEditorComponents",	// the timeline's clip control
			"Braveren.NGStudio.EditorComponents.MovieEditorComponents.BasicStorylineClipControlRegister, X_MovieEditorComponents",	// the storyline's clip control
			"Braveren.NGStudio.EditorComponents.MovieEditorComponents.BasicNavigatorClipControlRegister, X_MovieEditorComponents",	// the navigator's clip control
			"Braveren.NGStudio.EditorComponents.Util.BasePlayerRegistration, X_EditorComponentsUtil",	// the editors' player model (IBasePlayerModel)
			"MediaEditor.MediaEditorComponent, X_MediaEditor",	// media (photo/video/audio) editor
			"Braveren.NGStudio.EditorComponents.ClipEditorComponents.TransportModelRegistration, X_ClipEditorComponents",	// the editors' transport model (ITransportModel)
			"MovieEditorNS.MovieEditorRegistration, X_MovieEditor",	// movie editor (model and view factories, commands, the movie project asset types)
			"Braveren.NGStudio.EditorComponents.DVDEditorComponents.DVDEditorComponentsRegistration, X_DVDEditorComponents",	// DVD menu list, chapter list, menu overlay, tool bar, menu preview (models, views, commands)
			"Braveren.NGStudio.Editors.DVDEditorNS.DVDEditorRegistration, X_DVDEditor",	// DVD editor (model and view factories, commands, the disc project asset types, creating a disc from a movie)
			"DesktopNS.DesktopRegistration, Desktop",	// the desktop (IDesktop), statistics, background jobs, command error handler, the desktop's settings pages
			"Braveren.NGStudio.EditorComponents.TitleEditorComponents.TitleEditorComponentsRegistration, X_TitleEditorComponents",	// title editor components: players, toolbar, layer list, attributes panel, colour picker, looks and motions library
			"TitleEditorNS.TitleEditorRegistration, X_TitleEditor",	// title editor (model and view factories, commands, the title and menu project asset types)
		};
	}
}
