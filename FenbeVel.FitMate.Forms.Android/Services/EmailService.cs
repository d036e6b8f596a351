/*
 * Opens a mailto link in the default mail app without awaiting the launch; subject and body are
 * URI-escaped, with null treated as empty, and the recipient is inserted unescaped.
 */
using System;
using Xamarin.Essentials;
using IEmail = FenbeVel.FitMate.Forms.Services.IEmailService;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class EmailService : IEmail
    {
        public void SendEmail(string to, string subject, string body)
        {
            _ = Launcher.OpenAsync(new Uri(string.Format("mailto:{0}?subject={1}&body={2}", to, Uri.EscapeDataString(subject ?? string.Empty), Uri.EscapeDataString(body ?? string.Empty))));
        }
    }
}
