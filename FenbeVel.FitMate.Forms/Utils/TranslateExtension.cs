/*
 * XAML markup extension that looks up the Text key in the assembly's embedded AppResources table
 * and returns the localized string. When no entry exists it falls back to the key itself.
 * Translate lets code reuse the same lookup outside XAML.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Utils {
    [ContentProperty ( "Text" )]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "FenbeVel.FitMate.Forms.Resources.AppResources";

        public TranslateExtension()
        {
            // On other platforms ci stays null, so GetString uses the current UI culture.
            if ( Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android" )
            {
                ci = DependencyService.Get<ILocalize> ().GetCurrentCultureInfo ();
            }
        }

        public string Text { get; set; }

        public object ProvideValue ( IServiceProvider serviceProvider )
        {
            if ( Text == null )
                return "";

            var translation = new ResourceManager ( ResourceId, typeof ( TranslateExtension ).GetTypeInfo ().Assembly ).GetString ( Text, ci );

            if ( translation == null )
            {
                translation = Text;
            }

            return translation;
        }

        public string Translate ( string text )
        {
            Text = text;
            // Passing null is fine because ProvideValue never reads the service provider.
            return ProvideValue ( null ).ToString ();
        }
    }
}
