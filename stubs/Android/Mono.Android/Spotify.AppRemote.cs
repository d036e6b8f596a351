// Stand-in for Spotify's Android app remote (Spotify.Android.AppRemote): Spotify is not installed on this device, so
// it is never found and a connection fails as the real SDK fails without the Spotify app.
using System;

namespace Com.Spotify.Android.Appremote.Api
{
    public class ConnectionParams : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(string clientId)
            {
            }

            public Builder SetRedirectUri(string redirectUri) => this;

            public Builder ShowAuthView(bool showAuthView) => this;

            public ConnectionParams Build() => new ConnectionParams();
        }
    }

    public interface IConnectorConnectionListener
    {
        void OnConnected(SpotifyAppRemote appRemote);

        void OnFailure(Exception error);
    }

    public class PlayerApi : Java.Lang.Object
    {
        public void Resume()
        {
        }

        public void Pause()
        {
        }

        public void SkipNext()
        {
        }

        public void SkipPrevious()
        {
        }
    }

    public class SpotifyAppRemote : Java.Lang.Object
    {
        public bool IsConnected => false;

        public PlayerApi PlayerApi { get; } = new PlayerApi();

        public static bool IsSpotifyInstalled(global::Android.Content.Context context) => false;

        public static void Connect(global::Android.Content.Context context, ConnectionParams connectionParams, IConnectorConnectionListener listener) =>
            listener.OnFailure(new InvalidOperationException("Spotify is not installed"));

        public static void Disconnect(SpotifyAppRemote appRemote)
        {
        }
    }
}
