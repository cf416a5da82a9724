/*
 * Registers a clip control factory with the IClipControlRegister interface, so that timeline views
 * can get BasicClipControl instances. BasicClipControlRegister declares that it depends on this
 * interface. In Init it fetches the register and hands it a new factory. The factory ranks view
 * ids, matches controls to a view id and creates new controls.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class BasicClipControlRegister : ExtenderRegistration
    {
        /// <summary>
        /// Init fetches this interface through PublicInterface.Get and uses the result with no null
        /// check; the publish list stays empty.
        /// </summary>
        private static readonly string[] dependon = { "IClipControlRegister" };
        private static readonly string[] publish = new string[0];

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;

            return Error.NoError;
        }

        public override Error Init()
        {
            IClipControlRegister regItf = PublicInterface.Get<IClipControlRegister>();
            regItf.Register(new BasicClipControlFactory());

            return Error.NoError;
        }
    }

    class BasicClipControlFactory : IClipControlFactory
    {
        /// <summary>
        /// TimelineView gets PerfectMatch, and any other view id, null included, falls to default
        /// and gets PartialMatch, so this factory never ranks itself out.
        /// </summary>
        public MvRanking GetRanking(string viewId)
        {
            switch (viewId)
            {
            case "TimelineView":
                return MvRanking.PerfectMatch;
            default:
                return MvRanking.PartialMatch;
            }
        }

        public bool IsControlMatchViewId(object control, string viewId)
        {
            // Only a BasicClipControl under TimelineView matches, so the same control under
            // another view id is rejected even though GetRanking gives that view PartialMatch.
            if (control is BasicClipControl && viewId == "TimelineView")
                return true;
            return false;
        }

        public ITimelineClipControl Create()
        {
            return new BasicClipControl();
        }
    }
}
