using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Publishes the class of the editors' transport model (the movie, DVD and title editors
    /// require it; the media editor creates its transport from it).
    /// </summary>
    public class TransportModelRegistration : ExtenderRegistration
    {
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = new string[0];
            publishing = new[] { "ITransportModel" };
            return Error.NoError;
        }

        public override Error Init()
        {
            ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
            return Error.NoError;
        }
    }
}
