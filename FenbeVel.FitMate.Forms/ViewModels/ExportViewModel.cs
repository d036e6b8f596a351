/*
 * Backs the export screen. It supplies a platform-specific ad unit id, shows the stored Strava
 * create count, and saves or clears Strava tokens from a partner response.
 */
using FenbeVel.FitMate.Forms.ServerModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ExportViewModel : ABaseViewModel
    {
        public string AdId => Device.RuntimePlatform == Device.iOS
                        ? "YOUR_IOS_EXPORT_AD_UNIT_ID"
                        : "YOUR_ANDROID_EXPORT_AD_UNIT_ID";
        public string CreateCount => settingsRepo.Get().StravaCreateCount.ToString();

        public async System.Threading.Tasks.Task SaveStravaInfo(PartnerResponse response)
        {
            var settings = await settingsRepo.GetAsync();
            // A null response or a blank refresh token clears the stored Strava info instead of
            // saving it.
            if (string.IsNullOrWhiteSpace(response?.refresh_token))
            {
                settings.ClearStravaInfo();
            }
            else
            {
                settings.StravaAccessToken = response.access_token;
                // Expiry is stored 60 seconds early: expires_in 21600 gives ticks for now plus
                // 21540 seconds.
                settings.StravaAccessTokenExpireTick = System.DateTime.UtcNow.AddSeconds(response.expires_in - 60).Ticks;
                settings.StravaRefreshToken = response.refresh_token;
                await settings.CommitStravaInfo();
            }

            Device.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(IsStrava)));
        }
    }
}
