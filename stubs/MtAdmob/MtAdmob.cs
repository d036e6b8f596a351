// Stand-in for MarcTron's Plugin.MtAdmob: there is no ad network. A banner (MTAdView, MtAdmobBannerView) is a
// placeholder view the device runner shows as [ad]; a loaded interstitial, when shown, prints "[ad] interstitial".
// Whether to show ads at all stays the app's rule.
using System;
using MarcTron.Plugin.Interfaces;
using Xamarin.Forms;

namespace MarcTron.Plugin.Interfaces
{
    public interface IMTAdmob
    {
        bool UserPersonalizedAds { get; set; }
        void LoadInterstitial(string adUnitId);
        void ShowInterstitial();
    }
}

namespace MarcTron.Plugin
{
    public static class CrossMTAdmob
    {
        public static IMTAdmob Current { get; } = new PlaceholderAdmob();

        sealed class PlaceholderAdmob : IMTAdmob
        {
            bool interstitialLoaded;

            public bool UserPersonalizedAds { get; set; }

            public void LoadInterstitial(string adUnitId) => interstitialLoaded = true;

            public void ShowInterstitial()
            {
                if (!interstitialLoaded)
                    return;
                interstitialLoaded = false;
                Console.WriteLine("[ad] interstitial");
            }
        }
    }
}

namespace MarcTron.Plugin.Controls
{
    public enum AdSize
    {
        Banner,
        FULL_BANNER
    }

    public class MTAdView : View
    {
        public static readonly BindableProperty AdsIdProperty = BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView));
        public static readonly BindableProperty PersonalizedAdsProperty = BindableProperty.Create(nameof(PersonalizedAds), typeof(bool?), typeof(MTAdView));

        public string AdsId
        {
            get => (string)GetValue(AdsIdProperty);
            set => SetValue(AdsIdProperty, value);
        }

        public bool? PersonalizedAds
        {
            get => (bool?)GetValue(PersonalizedAdsProperty);
            set => SetValue(PersonalizedAdsProperty, value);
        }
    }

    public class MtAdmobBannerView : View
    {
        public string AdUnitId { get; set; }
        public AdSize AdSize { get; set; }
    }
}
