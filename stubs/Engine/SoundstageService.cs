// Stand-in for the native media engine, which is outside this code: its soundstage service, the
// manager of the music providers. The providers are the engine's plug-ins: the service installs
// those that its music operators name (MusicProviders.cs) as it starts, keeps them and any others
// installed into it in memory, by their ID, and answers from them.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class SoundstageService : ISoundstageService
    {
        private readonly Dictionary<Guid, ISoundstageProvider> _providers = new Dictionary<Guid, ISoundstageProvider>();

        public SoundstageService()
        {
            Install(new MusicProvider());
            Install(new OutsideMusicProvider());
        }

        public string Description
        {
            get { return "SoundstageService"; }
        }

        /// <summary>
        /// Installs a provider under its ID, as the engine does with each provider plug-in it finds.
        /// </summary>
        public void Install(ISoundstageProvider provider)
        {
            lock (_providers)
            {
                _providers[provider.ID] = provider;
            }
        }

        public bool HasProvider(Guid id)
        {
            return GetProvider(id) != null;
        }

        public bool IsExternalUiProvider(Guid id)
        {
            ISoundstageProvider provider = GetProvider(id);
            return provider != null && provider.HasExternalUi;
        }

        /// <summary>
        /// The installed provider of the ID; null when there is none.
        /// </summary>
        public ISoundstageProvider GetProvider(Guid id)
        {
            lock (_providers)
            {
                ISoundstageProvider provider;
                return _providers.TryGetValue(id, out provider) ? provider : null;
            }
        }

        public IList<ISoundstageProviderDescription> Providers { get { throw new NotSupportedException(); } }
        public ISoundstageProviderDescription ProviderDescription(Guid id) { throw new NotSupportedException(); }
    }
}
