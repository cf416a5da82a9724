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
			"Braveren.TaltaNia.Registration, Braveren.TaltaNia",	// 015: command registry, command sequence manager
			"EngineStandIn.EngineRegistration, EngineStandIn",	// stubs/Engine: the media engine's services (asset database, ...)
			"Braveren.TaltaNia.AssetWatcherService.AssetWatcherServiceRegistration, Braveren.TaltaNia.AssetWatcherService",	// 031: asset watcher service, asset DB import
			"Braveren.TaltaNia.AssetWatcherService.AssetWatchersRegistration, Braveren.TaltaNia.AssetWatcherService",	// 001: folder, sound effect, effect and DB entry watchers
			"Braveren.TaltaNia.AssetWatcherService.DbThumbnailCreatorRegistration, Braveren.TaltaNia.AssetWatcherService",	// 017: thumbnail creator
			"Braveren.NGStudio.ElromexTools.EditorModelManager, X_ElromexTools",	// 038: editor model manager
			"Braveren.NGStudio.ElromexTools.PixieHandlerRegistration, X_ElromexTools",	// 038: licence features (Pixie), ElromexTools resources
			"Braveren.NGStudio.ElromexTools.ErrorHandlerRegistration, X_ElromexTools",	// 038: error handler
			"Braveren.NGStudio.ElromexTools.FindWin32FontNamesRegistration, X_ElromexTools",	// 038: Win32 font names
			"Braveren.NGStudio.EditorComponents.ControlPanelComponents.ControlPanelRegistration, X_ControlPanel",	// 022: control panel (settings pages)
			"Braveren.NGStudio.EditorComponents.Util.EditorComponentsUtilRegistration, X_EditorComponentsUtil",	// 023: pan/zoom, bottom bar, info player commands and strings
		};
	}
}
