/*
 * Shows user feedback on Android: a loading spinner over the current activity through AndHUD's
 * shared instance, removed by Dismiss, and a long toast for plain messages.
 */
using Android.Widget;
using AndroidHUD;
using FenbeVel.FitMate.Forms.Services;
using AndroidApplication = Android.App.Application;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class ToastService : IToastService
    {
        public void Dismiss()
        {
            AndHUD.Shared.Dismiss();
        }

        public void ShowLoading()
        {
            AndHUD.Shared.Show(Xamarin.Essentials.Platform.CurrentActivity, null);
        }

        public void Show(string message)
        {
            Toast.MakeText(AndroidApplication.Context, message, ToastLength.Long).Show();
        }
    }
}
