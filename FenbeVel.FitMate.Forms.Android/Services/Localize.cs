/*
 * Reads the current UI culture. SetLocale changes both the formatting culture and the UI culture,
 * but only for the calling thread; other threads keep theirs.
 */
using System.Globalization;
using System.Threading;
using FenbeVel.FitMate.Forms.Services;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    // the device's language for the app's texts
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
