/*
 * Values that name where a sign-in page was opened from.
 */
namespace FenbeVel.FitMate.Forms.Utils
{
    public enum SignInPageOrigin
    {
        Restoration, Settings, Highscore, Home, MainPage
    }
}
