
/*
 * Specializes the smart model for slideshow mode. Only picture assets fit, the transformer gets
 * the slideshow target, and the mode is SmartSlide. Like the movie model, it registers with
 * TAUManager under its own name before the base initialization and unregisters before the base
 * shutdown.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class SlideSmartModel : SmartModel, ISlideSmartModel
    {
        #region ISlideSmartModel Member
        public override void Initialize(MVCInfo info)
        {
            TAUManager.RegisterObject("SlideSmartModel", this);
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            TAUManager.UnregisterObject("SlideSmartModel");
            return base.Shutdown();
        }

		public override bool GraphicFitWithMode(IDbObject dbObject)
		{
			DbRecord record = dbObject.Record;
			// Video records are rejected here, unlike in movie mode, so a slideshow is built from
			// pictures alone.
			return (record.AssetType == PictureAssetType);
		}

        /// <summary>
        /// ThemeSelectorControl reads this mode, and because it is not SmartMovie, the slideshow
        /// transformer target is chosen.
        /// </summary>
        public override BarTool.Mode Mode
        {
            get
            {
                return BarTool.Mode.SmartSlide;
            }
        }

        /// <summary>
        /// Init Transformer target type
        /// </summary>

        public override void InitTransformerTargetType()
        {
            SetTargetType(SmartGeneratorDefines.SlideshowTarget);
        }

        /// <summary>
        /// Get error message for cannot find any compatable sources.
        /// </summary>
        /// <returns>error message.</returns>

        public override string GetWrongSourcesMessage()
        {
            return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.SmartSlide.WrongSourcesMessage");
        }
#endregion
    };

}
