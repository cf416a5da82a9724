/*
 * Registers the voice-over extension: it depends on ITimelineModel and publishes IVoiceOverModel.
 * Init maps that interface to VoiceOverModel and registers the voice-over view factory. Both
 * methods return NoError.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class VoiceOverRegistration : ExtenderRegistration
    {
        private static string[] dependon =
        {
            "ITimelineModel"
        };

        private static string[] publish =
        {
            "IVoiceOverModel"
        };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            // The shared static arrays are handed out by reference, not copied.
            depending = dependon;
            publishing = publish;

            return Error.NoError;
        }

        public override Error Init()
        {
            ClassTypeImplementingInterface.Publish<IVoiceOverModel>(typeof(VoiceOverModel));
            ModelViewManager.RegisterView(new VoiceOverViewFactory());

            return Error.NoError;
        }
    }
}
