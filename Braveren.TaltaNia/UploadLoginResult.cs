/*
 * Lists the outcomes of IUploadLogin.DoLogin; Login_OK is zero and so is the default.
 */
namespace Braveren.TaltaNia
{
    public enum UploadLoginResult
    {
        Login_OK,
        Login_FAILED,
        Login_BAD_ID,
        Login_BAD_PWD,
        Login_NEED_TOS,
        Login_ACCT_EXPIRED,
        Login_SERVER_FAILED
    }
}
