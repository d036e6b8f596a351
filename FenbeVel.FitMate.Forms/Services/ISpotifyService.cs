/*
 * Contract for controlling an external music app: install, authorization and premium checks,
 * connection, and playback commands that each return a Boolean outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static System.String;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface ISpotifyService
    {
        Boolean IsInstalled();

        Boolean IsAuthorized();

        Boolean IsPremium();

        void LaunchSpotify();

        void Connect();

        void SilentConnect();

        void Disconnect();

        Boolean Resume();
        Boolean Pause();
        Boolean Next();
        Boolean Previous();

        /// <summary>
        /// Receives the auth result as string key/value pairs.
        /// </summary>
        Task ProcessCallback(Dictionary<String, String> authResult);
    }
}
