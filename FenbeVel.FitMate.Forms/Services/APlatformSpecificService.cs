/*
 * Serves as a base for platform services: subclasses supply the platform hooks, while sign-in data
 * is shared through Xamarin.Essentials SecureStorage under fixed keys. SaveAuthAccountAsync writes
 * tokens and times as tick strings, GetAuthAccount parses them back into UTC DateTimes, and
 * DeleteAuthAccountAsync removes the same keys.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Services
{
	public abstract class APlatformSpecificService : IPlatformSpecificService, IBasePlatformSpecificService
	{
		public abstract void CheckHealthKitAccess();
		public abstract void OpenAppSettings();
		public abstract void OpenNetworkSettings();
		public abstract string GetCustomerBuildNumber();
		public abstract int GetInternalBuildNumber();
		public abstract void PerformBackgroundSync();
		public abstract (double x, double y) GetAbsCoordinate(View v);
		public abstract Task PresentPrivacyConsentForm();
		public abstract bool IsPrivacyConsentRequired();

		public async Task SaveAuthAccountAsync(InMemoryUserAccount account)
		{
			// Nothing is written without a non-blank email, so earlier values stay. A missing time
			// is saved as an empty string, which GetAuthAccount's TryParse rejects, leaving that
			// time null.
			if (account != null && !string.IsNullOrWhiteSpace(account.UserEmail))
			{

				await SecureStorage.SetAsync("Username", account.UserEmail);
				await SecureStorage.SetAsync("AccessToken", account.AccessToken);
				await SecureStorage.SetAsync("RefreshToken", account.RefreshToken);
				await SecureStorage.SetAsync("IdToken", account.IdToken);
				await SecureStorage.SetAsync("AExpiryTick", account.AExpiryUTC.HasValue ? account.AExpiryUTC.Value.Ticks.ToString() : string.Empty);
				await SecureStorage.SetAsync("RExpiryTick", account.RExpiryUTC.HasValue ? account.RExpiryUTC.Value.Ticks.ToString() : string.Empty);
				await SecureStorage.SetAsync("LastSyncTick", account.LastSyncUTC.HasValue ? account.LastSyncUTC.Value.Ticks.ToString() : string.Empty);
			}
		}

		/// <summary>
		/// Runs synchronously; each key is removed independently of whether it exists.
		/// </summary>
		public void DeleteAuthAccountAsync()
		{
			SecureStorage.Remove("Username");
			SecureStorage.Remove("AccessToken");
			SecureStorage.Remove("RefreshToken");
			SecureStorage.Remove("IdToken");
			SecureStorage.Remove("AExpiryTick");
			SecureStorage.Remove("RExpiryTick");
			SecureStorage.Remove("LastSyncTick");
		}

		/// <summary>
		/// Returns an empty account when no username is stored, so callers can test UserEmail.
		/// Otherwise each read also forwards the IdToken to the wear service.
		/// </summary>
		public async Task<InMemoryUserAccount> GetAuthAccount()
		{
			var authAccount = new InMemoryUserAccount();

			var username = await SecureStorage.GetAsync("Username");

			if (string.IsNullOrWhiteSpace(username))
			{
				return authAccount;
			}

			authAccount.UserEmail = username;
			authAccount.AccessToken = await SecureStorage.GetAsync("AccessToken");

			if (long.TryParse(await SecureStorage.GetAsync("AExpiryTick"), out long accessTicks))
			{
				authAccount.AExpiryUTC = new System.DateTime(accessTicks, System.DateTimeKind.Utc);
			}

			authAccount.RefreshToken = await SecureStorage.GetAsync("RefreshToken");

			if (long.TryParse(await SecureStorage.GetAsync("RExpiryTick"), out long refreshTicks))
			{
				authAccount.RExpiryUTC = new System.DateTime(refreshTicks, System.DateTimeKind.Utc);
			}

			authAccount.IdToken = await SecureStorage.GetAsync("IdToken");
			DependencyService.Get<IWearService>().SendAccessToken(authAccount.IdToken);

			if (long.TryParse(await SecureStorage.GetAsync("LastSyncTick"), out long syncTicks))
			{
				authAccount.LastSyncUTC = new System.DateTime(syncTicks, System.DateTimeKind.Utc);
			}

			return authAccount;
		}

		protected string GetPrefix()
		{
			return "v.";
		}

		protected void DisplayCurrentATTStatus(string statusString)
		{
			// The status string is the sender, and "ShowConsentStatus" is the message name
			// subscribers listen for.
			MessagingCenter.Send(statusString, "ShowConsentStatus");
		}
	}
}
