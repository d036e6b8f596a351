/*
 * Contract for notifications and sounds. Each Play method takes a flag that controls whether sound
 * is played, and the flag on CompleteNotification defaults to true.
 */
using System;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface INotificationService
    {
        void SetNotification();

        void PlaySet(Boolean toPlaySound);
        void PlayRest(Boolean toPlaySound);
        void PlayEnd(Boolean toPlaySound);
        void PlayReady(Boolean toPlaySound);

        void CompleteNotification(Boolean toPlaySound = true);

        void ClearNotification();

        /// <summary>
        /// Takes the time as an int, and the interface does not fix its unit.
        /// </summary>
        void StillThereNotification(int time);

        void ForceStopNotification();

        void SpeakWords(String text);

        void ReleaseNotificationSounds();

        Boolean IsLowVolume();

        Boolean RegisterLocalNotification();

        void ClearScheduledNotification();

        void ScheduleReminderNotification();
    }
}
