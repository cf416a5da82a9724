/*
 * Specializes the smart model for movie mode. It accepts video and picture assets, targets the
 * movie transformer, reports SmartMovie as its mode and supplies the movie wording of the
 * wrong-sources message. It registers itself with TAUManager under a fixed name before the base
 * initialization and removes that entry before the base shutdown.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class MovieSmartModel : SmartModel, IMovieSmartModel
    {
		#region IMovieSmartModel Members

        public override void Initialize(MVCInfo info)
        {
            TAUManager.RegisterObject("MovieSmartModel", this);
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            TAUManager.UnregisterObject("MovieSmartModel");
            return base.Shutdown();
        }

		/// <summary>
		/// Returns true only for video or picture records, and any other asset type is rejected in
		/// movie mode.
		/// </summary>
		public override bool GraphicFitWithMode(IDbObject dbObject)
		{
			DbRecord record = dbObject.Record;
			return (record.AssetType == VideoAssetType
			        ||
			        record.AssetType == PictureAssetType);
		}

        /// <summary>
        /// Init Transformer target type
        /// </summary>

        public override void InitTransformerTargetType()
        {
            SetTargetType(SmartGeneratorDefines.MovieTarget);
        }
        
        /// <summary>
        /// Get error message for cannot find any compatable sources.
        /// </summary>
        /// <returns>error message.</returns>

        public override string GetWrongSourcesMessage()
        {
            return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.SmartMovie.WrongSourcesMessage");
        }

        /// <summary>
        /// ThemeSelectorControl compares this value to pick the movie transformer target.
        /// </summary>
        public override BarTool.Mode Mode
        {
            get
            {
                return BarTool.Mode.SmartMovie;
            }
        }

        #endregion
    };

}
