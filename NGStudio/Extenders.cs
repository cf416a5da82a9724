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
		};
	}
}
