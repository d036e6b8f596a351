/*
 * Contract for reading and setting the culture, passed as a CultureInfo.
 */
using System.Globalization;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
