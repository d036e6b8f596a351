/*
 * Contract for sending one message, with recipient, subject and body given as strings.
 */
using System;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface IEmailService
    {
        void SendEmail(String to, String subject, String body);
    }
}
