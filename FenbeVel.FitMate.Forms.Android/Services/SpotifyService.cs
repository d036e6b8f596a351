/*
 * Controls Spotify playback through the app-remote SDK. Connect and SilentConnect start an
 * asynchronous connection that the SDK reports either to OnConnected, which keeps the remote, or
 * to OnFailure. Connection, disconnection and failure are each announced over MessagingCenter.
 * Playback commands go through the kept remote's player.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Com.Spotify.Android.Appremote.Api;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    // Spotify through its app remote, which needs the Spotify app on the device
    public class SpotifyService : Java.Lang.Object, ISpotifyService, IConnectorConnectionListener
    {
        private const string SPOTIFY_PACKAGE = "com.spotify.music";
        private SpotifyAppRemote appRemote;

        public bool IsInstalled() => SpotifyAppRemote.IsSpotifyInstalled(Android.App.Application.Context);

        /// <summary>
        /// A connected remote is what counts as authorized here. Before any connection, or after
        /// Disconnect, this is false.
        /// </summary>
        public bool IsAuthorized() => appRemote?.IsConnected ?? false;

        public bool IsPremium() => false;

        public void LaunchSpotify()
        {
            var intent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(SPOTIFY_PACKAGE);
            if (intent != null)
            {
                // NewTask is required because the activity is started from the application
                // context, not from an activity.
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
        }

        public void Connect() => Connect(true);

        public void SilentConnect() => Connect(false);

        /// <summary>
        /// SilentConnect passes false, so the SDK shows no sign-in screen of its own.
        /// </summary>
        private void Connect(bool showAuthView)
        {
            var connectionParams = new ConnectionParams.Builder(Constants.SPOTIFY_CLIENT_ID)
                .SetRedirectUri(Constants.SPOTIFY_REDIRECT_URI)
                .ShowAuthView(showAuthView)
                .Build();
            SpotifyAppRemote.Connect(Android.App.Application.Context, connectionParams, this);
        }

        public void Disconnect()
        {
            SpotifyAppRemote.Disconnect(appRemote);
            appRemote = null;
            // The same message as on connect is sent, so a listener reading IsAuthorized now gets
            // false.
            MessagingCenter.Send(string.Empty, Constants.SPOTIFY_AUTHORIZED);
        }

        public bool Resume() => Play(p => p.Resume());
        public bool Pause() => Play(p => p.Pause());
        public bool Next() => Play(p => p.SkipNext());
        public bool Previous() => Play(p => p.SkipPrevious());

        /// <summary>
        /// Returns false, sending no command, when not connected. A true result only means the
        /// command was handed to the player API, not that it succeeded.
        /// </summary>
        private bool Play(Action<PlayerApi> action)
        {
            if (!IsAuthorized())
            {
                return false;
            }
            action(appRemote.PlayerApi);
            return true;
        }

        public Task ProcessCallback(Dictionary<string, string> authResult) => Task.CompletedTask;

        public void OnConnected(SpotifyAppRemote connected)
        {
            appRemote = connected;
            MessagingCenter.Send(string.Empty, Constants.SPOTIFY_AUTHORIZED);
        }

        public void OnFailure(Exception error)
        {
            MessagingCenter.Send(error.Message, Constants.SPOTIFY_ERROR);
        }
    }
}
