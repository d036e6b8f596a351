/*
 * Each typed property reads and writes its text in the values map, keyed by the property's own
 * name through CallerMemberName, using invariant culture. A set updates values at once and queues
 * the text in pendingRows, and a save takes the queued rows with GetPendingRowsCopy. The account
 * fields are read through UserAccount, which is fetched from IPlatformSpecificService on first
 * use. The Clear methods reset their values and start a settings save without waiting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Models
{
    // the typed view over the SettingRow key/value rows; a changed value waits in the pending rows
    // until SettingsRepository.SaveSettingsAsync writes it. The signed-in account is kept by the platform.
    public class Settings
    {
        private readonly Dictionary<string, string> values;
        private readonly Dictionary<string, string> pendingRows = new Dictionary<string, string>();
        private InMemoryUserAccount userAccount;

        public Settings(IEnumerable<SettingRow> rows)
        {
            // Keys come from a primary-key column, so they are unique; a duplicate would make
            // ToDictionary throw.
            values = rows.ToDictionary(r => r.Key, r => r.Value);
        }

        // a save takes the rows it writes, so that two saves at once (the app's start and a page's) do not insert the
        // same row twice, and a value changed during a save stays pending for the next one
        public Dictionary<string, string> GetPendingRowsCopy()
        {
            // Copy and clear happen under the same lock that Set uses, so each concurrent set
            // lands wholly in this copy or wholly in the next.
            lock (pendingRows)
            {
                var copy = new Dictionary<string, string>(pendingRows);
                pendingRows.Clear();
                return copy;
            }
        }

        // the rows were taken by GetPendingRowsCopy
        public void ClearPendingRow()
        {
        }

        /// <summary>
        /// The key is the calling property's name, so renaming a property leaves its stored row
        /// unread. An absent key gives null.
        /// </summary>
        private string Get([CallerMemberName] string key = null) => values.TryGetValue(key, out var value) ? value : null;

        private void Set(object value, [CallerMemberName] string key = null)
        {
            // Invariant text keeps values readable under any device locale: true is stored as
            // True, 1500 as 1500, and null as empty text.
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            lock (pendingRows)
            {
                values[key] = text;
                pendingRows[key] = text;
            }
        }

        /// <summary>
        /// Missing or unparseable text reads as 0, or as false in GetBool; bool.TryParse accepts
        /// True or true.
        /// </summary>
        private int GetInt([CallerMemberName] string key = null) => int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        private long GetLong([CallerMemberName] string key = null) => long.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        private bool GetBool([CallerMemberName] string key = null) => bool.TryParse(Get(key), out var value) && value;

        /// <summary>
        /// Setting 5 stores 5 and reads back 5. Setting null stores empty text, which fails to
        /// parse and reads back as null.
        /// </summary>
        public int? CurrentGroupId { get => int.TryParse(Get(), out var value) ? value : (int?)null; set => Set(value); }
        public int DatabaseVersion { get => GetInt(); set => Set(value); }
        public int WelcomePageVersion { get => GetInt(); set => Set(value); }
        public bool AnnounceFeature { get => GetBool(); set => Set(value); }
        public long LastBootDate { get => GetLong(); set => Set(value); }
        public int BootCount { get => GetInt(); set => Set(value); }
        public bool HasCrashPreviousSession { get => GetBool(); set => Set(value); }
        public long PurchaseDateTick { get => GetLong(); set => Set(value); }
        public long LastReceiptValidateTick { get => GetLong(); set => Set(value); }
        public string PremiumReceiptString { get => Get(); set => Set(value); }
        public bool ToUpdate { get => GetBool(); set => Set(value); }
        public bool SilentMode { get => GetBool(); set => Set(value); }
        public bool IsInBackground { get => GetBool(); set => Set(value); }
        public int ResetCount { get => GetInt(); set => Set(value); }
        public bool RatePrompt { get => GetBool(); set => Set(value); }
        public int CompleteWorkoutForRate { get => GetInt(); set => Set(value); }
        public string StravaAccessToken { get => Get(); set => Set(value); }
        public string StravaRefreshToken { get => Get(); set => Set(value); }
        public long StravaAccessTokenExpireTick { get => GetLong(); set => Set(value); }
        public int StravaCreateCount { get => GetInt(); set => Set(value); }
        public long FirstUseTick { get => GetLong(); set => Set(value); }
        public bool NotificationPrompt { get => GetBool(); set => Set(value); }
        /// <summary>
        /// A plain auto-property with no row behind it, so it lives only in this object and is
        /// never saved.
        /// </summary>
        public string InMemorySignInEmailAddress { get; set; }

        public InMemoryUserAccount UserAccount
        {
            // The first access blocks on the platform's GetAuthAccount; with no service or a null
            // result, a blank account is used. The cached account is then reused until the setter
            // or ClearUserAccountAsync replaces it.
            get => userAccount ??= DependencyService.Get<IPlatformSpecificService>()?.GetAuthAccount().Result ?? new InMemoryUserAccount();
            set => userAccount = value;
        }

        public string SignInUser => UserAccount.UserEmail;
        public string IdToken => UserAccount.IdToken;
        public string AccessToken => UserAccount.AccessToken;

        public DateTime? LastSyncUTC
        {
            // Not queued as a settings row; CommitUserAccountAsync saves it with the account.
            get => UserAccount.LastSyncUTC;
            set => UserAccount.LastSyncUTC = value;
        }

        public async Task CommitUserAccountAsync()
        {
            await DependencyService.Get<IPlatformSpecificService>().SaveAuthAccountAsync(UserAccount);
        }

        public Task ClearUserAccountAsync()
        {
            DependencyService.Get<IPlatformSpecificService>().DeleteAuthAccountAsync();
            userAccount = new InMemoryUserAccount();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads see the cleared values at once, while the save runs in the background. Empty text
        /// is what gets stored for the two tokens.
        /// </summary>
        public void ClearStravaInfo()
        {
            StravaAccessToken = null;
            StravaRefreshToken = null;
            StravaAccessTokenExpireTick = 0;
            _ = CommitStravaInfo();
        }

        /// <summary>
        /// Runs the full settings save, so every pending row goes with it, not only the Strava
        /// ones; CommitPremiumInfo does the same.
        /// </summary>
        public Task CommitStravaInfo() => DependencyService.Get<ISettingsRepository>().SaveSettingsAsync();

        public void ClearPremiumInfo()
        {
            PremiumReceiptString = null;
            PurchaseDateTick = 0;
            LastReceiptValidateTick = 0;
            _ = CommitPremiumInfo();
        }

        public Task CommitPremiumInfo() => DependencyService.Get<ISettingsRepository>().SaveSettingsAsync();
    }
}
