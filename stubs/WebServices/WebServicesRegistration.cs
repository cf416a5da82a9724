// Stand-in for the outside web service clients' extender: it publishes the cloud connector,
// which is never signed in, and the upload service's sign-in, which always fails.
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.ULServices;

namespace WebServicesStandIn
{
    public class WebServicesRegistration : ExtenderRegistration
    {
        private static readonly string[] publish = { "IULSCloudConnector", "IUploadLogin" };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = new string[0];
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            PublicInterface.Publish<IULSCloudConnector>(new ULSCloudConnector());
            PublicInterface.Publish<IUploadLogin>(new UploadLogin());
            return Error.NoError;
        }
    }
}
