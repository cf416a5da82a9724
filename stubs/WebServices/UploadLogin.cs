// Stand-in for the sign-in of the vendor's upload service, which the export's web upload uses.
// That server is outside this code: the stand-in reaches no server, so every sign-in fails.
using System;
using Braveren.TaltaNia;

namespace WebServicesStandIn
{
    public class UploadLogin : IUploadLogin
    {
        public UploadLoginResult DoLogin(String URL, String username, String password)
        {
            return UploadLoginResult.Login_SERVER_FAILED;
        }
    }
}
