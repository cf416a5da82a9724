using System;

using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetWatcherService
{
    public class DbThumbnailCreatorRegistration : Braveren.AppFramework.ExtenderRegistration
    {
        /// <summary>
        /// Interface names are returned as these shared arrays, not as copies.
        /// </summary>
        private static string[] dependon = new string[] { "ICache", "IAssetDb", "IStatistics" };
        private static string[] publish = new string[] { "IDbThumbnailCreator" };

        /// <summary>
        /// Retrieve information required for initialization. 
        /// </summary>
        public override ExtenderRegistration.Error GetDependencies(out String[] depending, out String[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return ExtenderRegistration.Error.NoError;
        }

        /// <summary>
        /// Make the required interfaces public. 
        /// </summary>
        public override ExtenderRegistration.Error Init()
        {
            // This is the first access to Instance, so the constructor fetches IAssetDbQuery and
            // IStatistics here. No thread is started yet.
            PublicInterface.Publish<IDbThumbnailCreator>(DbThumbnailCreator.Instance);
            return ExtenderRegistration.Error.NoError;
        }

        /// <summary>
        /// Every extender is initialised: the worker starts, with no delay before each pass.
        /// </summary>
        public override ExtenderRegistration.Error PostInit()
        {
            DbThumbnailCreator.Instance.Start(0);
            return ExtenderRegistration.Error.NoError;
        }

        public override ExtenderRegistration.Error ShutDown()
        {
            // This returns at once if Start never created the worker thread.
            DbThumbnailCreator.Instance.ShutDown();
            return ExtenderRegistration.Error.NoError;
        }
    }
}
