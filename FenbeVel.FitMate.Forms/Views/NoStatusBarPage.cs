/*
 * A content page that, while shown, keeps an AServiceViewModel's IsConnected flag in line with
 * network access: it reads the current state on appearing, then follows connectivity messages
 * until it disappears.
 */
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public class NoStatusBarPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var viewModel = this.BindingContext as AServiceViewModel;
            if (viewModel != null)
            {
                // Only full Internet access counts as connected; local or constrained access gives
                // false.
                viewModel.IsConnected = Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
            }

            // Subscribing on every appearance relies on the unsubscribes in OnDisappearing to stop
            // handlers piling up across visits.
            MessagingCenter.Subscribe<AServiceViewModel>(this, "ConnectivityChangedDisconnected", NetworkDisconnected);
            MessagingCenter.Subscribe<AServiceViewModel>(this, "ConnectivityChangedConnected", NetworkConnected);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<AServiceViewModel>(this, "ConnectivityChangedDisconnected");
            MessagingCenter.Unsubscribe<AServiceViewModel>(this, "ConnectivityChangedConnected");
        }

        void NetworkDisconnected(AServiceViewModel model)
        {
            if (model != null)
            {
                // Updates the message's sender, which need not be this page's binding context.
                model.IsConnected = false;
            }
        }

        void NetworkConnected(AServiceViewModel model)
        {
            if (model != null)
            {
                model.IsConnected = true;
            }
        }

    }
}
