/*
 * Holds Xamarin.Forms colors built from ARGB hex, all with full alpha. It also holds a message key
 * and picks the interstitial ad unit id by platform. GoalBlue and Accent share the same value.
 */
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Utils
{
    public static class FormsConstants
    {
        public const string ROUND_NAME_UNFOCUSED = "RoundNameUnfocused";
        public static readonly Color Primary = Color.FromHex("#FFFF5722");
        public static readonly Color PrimaryText = Color.FromHex("#FF383838");
        public static readonly Color SecondaryText = Color.FromHex("#FF878787");
        public static readonly Color Secondary = Color.FromHex("#FFCFCFCF");
        public static readonly Color WarmupBlue = Color.FromHex("#FFFFC400");
        public static readonly Color GoalBlue = Color.FromHex("#FF1DA0F5");
        public static readonly Color WorkoutRed = Color.FromHex("#FFC71C27");
        public static readonly Color RestGreen = Color.FromHex("#FF5EAE01");
        public static readonly Color Accent = Color.FromHex("#FF1DA0F5");

        public static string InterstitialAdUnit
        {
            get
            {
                // Only iOS is checked. Every other runtime platform gets the Android ad unit id.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
                }

                return "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
            }
        }
    }
}
