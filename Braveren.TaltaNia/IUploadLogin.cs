/*
 * Declares one login call that takes a URL, a user name and a password and returns an
 * UploadLoginResult.
 */
using System;

namespace Braveren.TaltaNia
{
    [CSharpGenerator.ExportedInterface("{04F251B6-BDFE-4ce3-BDDE-9CC0A96F9809}")]
    public interface IUploadLogin
    {
        UploadLoginResult DoLogin(String URL, String username, String password);
    }
}
