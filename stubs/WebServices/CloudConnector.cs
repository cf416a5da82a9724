// Stand-in for the cloud connector (IULSCloudConnector), the client of the vendor's online
// services (sign-in, cloud storage). Those servers are outside this code: the stand-in signs in to
// none and offers nothing but the choice of the server it would talk to.
using Braveren.AppFramework;

namespace Braveren.ULServices
{
    /// <summary>
    /// The vendor's web service servers that the connector can talk to.
    /// </summary>
    public enum BraverenWebServiceServer
    {
        Production,
        Staging
    }

    public interface IULSCloudConnector : IPublicInterface
    {
        BraverenWebServiceServer ConnectionServer { get; set; }
    }

    public class ULSCloudConnector : IULSCloudConnector
    {
        public string Description
        {
            get { return "ULSCloudConnector"; }
        }

        public BraverenWebServiceServer ConnectionServer { get; set; }
    }
}
