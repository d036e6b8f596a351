// Stand-in for Xamarin.Essentials as FitMate uses it on this device: always online (the server is on this machine),
// a phone, links printed as the intents the phone would start, the secure store kept in the app's private storage,
// the installed version, and the system browser's sign-in played against the page the app names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        // the device stays online
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => name == other.name;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[intent] {Android.Content.Intent.ActionView} {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => CurrentActivity = activity;
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Android.Content.PM.PackageManager.Installed.VersionName;
    }

    // kept in a file of the app's private storage, as the phone's keystore keeps it for the app
    public static class SecureStorage
    {
        static readonly object locker = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "securestorage.json");

        static Dictionary<string, string> Read() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (locker)
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (locker)
            {
                var values = Read();
                values[key] = value;
                // The whole map is written as plain JSON text, while Xamarin.Essentials on Android
                // encrypts each value with a key held in the Android keystore.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (locker)
            {
                var values = Read();
                var removed = values.Remove(key);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return removed;
            }
        }
    }

    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    // the browser opens the page and follows its answer until it leads back to the app's callback address
    public static class WebAuthenticator
    {
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            Console.WriteLine($"[intent] {Android.Content.Intent.ActionView} {url}");
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                // Only one request is sent, and the first answer's Location must already be the
                // callback. A page that shows a form or redirects through more hops ends as
                // canceled here, while the real authenticator waits for the user's browser to
                // reach the callback.
                var response = await client.GetAsync(url);
                var location = response.Headers.Location;
                if (location == null || !location.ToString().StartsWith(callbackUrl.ToString().TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                {
                    throw new TaskCanceledException("The user closed the browser");
                }
                return new WebAuthenticatorResult
                {
                    Properties = location.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Split('=', 2))
                        .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : string.Empty)
                };
            }
        }
    }
}
