/*
 * Logs a named event; on Android it goes to Firebase Analytics.
 */
namespace FenbeVel.BaseFormsLibrary.Services
{
    public interface IFirebaseService
    {
        void LogEvent(string eventName);
    }
}
