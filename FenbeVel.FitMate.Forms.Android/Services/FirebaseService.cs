/*
 * Logs each named event to Firebase Analytics through the application context, with no event
 * parameters.
 */
using Firebase.Analytics;
using FenbeVel.BaseFormsLibrary.Services;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class FirebaseService : IFirebaseService
    {
        public void LogEvent(string eventName)
        {
            FirebaseAnalytics.GetInstance(Android.App.Application.Context).LogEvent(eventName, null);
        }
    }
}
