/*
 * Registers a clip-control factory with the IClipControlRegister service. The factory claims only
 * the "StorylineView" view id and creates BasicStorylineClipControl instances for it.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class BasicStorylineClipControlRegister : ExtenderRegistration
    {
        /// <summary>
        /// Init fetches IClipControlRegister through PublicInterface, so it is declared here as the
        /// single dependency, and the publish list stays empty.
        /// </summary>
        private static string[] dependon = { "IClipControlRegister" };
        private static string[] publish = { };

        public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override ExtenderRegistration.Error Init()
        {
            IClipControlRegister reg = PublicInterface.Get<IClipControlRegister>();
            reg.Register(new BasicStorylineClipControlFactory());
            return Error.NoError;
        }
    }

    class BasicStorylineClipControlFactory : IClipControlFactory
    {
        public MvRanking GetRanking(string viewId)
        {
            // This is an exact, case-sensitive string match, so any other id, including null,
            // ranks as MisMatch.
            if (viewId == "StorylineView")
                return MvRanking.PerfectMatch;
            return MvRanking.MisMatch;
        }

        public bool IsControlMatchViewId(object control, string viewId)
        {
            // Both conditions must hold: a storyline control reported for any other view id gives
            // false.
            if ((control is BasicStorylineClipControl) && (viewId == "StorylineView"))
                return true;
            return false;
        }

        public ITimelineClipControl Create()
        {
            return new BasicStorylineClipControl();
        }
    }
}
