/*
 * Drives the workout notification, sound cues, vibration, speech and a weekly reminder on Android.
 * On Android 8 and later the constructor registers one channel group and eight channels, and it
 * creates only the channels that are missing. The none, set, rest and complete channels are
 * silent, so cue sounds come from lazily built MediaPlayer instances. SetNotification creates the
 * shared builder, and UpdateNotification and CompleteNotification later change it and repost it
 * under one id. SetNotification must therefore run before a cue or completion.
 * StillThereNotification and ForceStopNotification replace that builder, and
 * ScheduleReminderNotification hands a separate notification to an alarm.
 */
using System;
using System.Collections.Generic;
using Android.App;

using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Speech.Tts;

using AndroidApplication = Android.App.Application;
using AndroidResource = FenbeVel.FitMate.Forms.Droid.Resource;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class NotificationService : Java.Lang.Object, INotificationService, TextToSpeech.IOnInitListener
    {
        /// <summary>
        /// Each channel id is also used as the channel's user-visible name, and the group uses
        /// CHANNEL_GROUP as both its id and its name.
        /// </summary>
        public const string CHANNEL_GROUP = "fenbevel.fitmate.notif";
        const string CHANNEL_ID_NONE = "fenbevel.fitmate.notif.none";
        const string CHANNEL_ID_SET = "fenbevel.fitmate.notif.set";
        const string CHANNEL_ID_REST = "fenbevel.fitmate.notif.rest";
        const string CHANNEL_ID_COMPLETE = "fenbevel.fitmate.notif.complete";
        const string CHANNEL_ID_STILLTHERE1 = "fenbevel.fitmate.notif.stillthere1";
        const string CHANNEL_ID_STILLTHERE2 = "fenbevel.fitmate.notif.stillthere2";
        const string CHANNEL_ID_STILLTHERE3 = "fenbevel.fitmate.notif.stillthere3";
        const string CHANNEL_ID_COME_BACK = "fenbevel.fitmate.notif.comeback";
        /// <summary>
        /// Used both as the request code of the reminder alarm's PendingIntent and as the
        /// notification id passed to the receiver; scheduling and clearing must use the same code
        /// so that Cancel finds the pending alarm.
        /// </summary>
        const int COME_BACK_NOTIF_ID = 654321;
        /// <summary>
        /// RGB accent passed to SetColor by every builder in this class.
        /// </summary>
        const int PRIMARY_COLOR = 0xE64A19;

        readonly IClockStateService clockService;
        /// <summary>
        /// Every notification this instance posts directly uses this id, so each post replaces the
        /// one before it.
        /// </summary>
        readonly int notificationId;

        /// <summary>
        /// Shared builder, null until SetNotification, StillThereNotification or
        /// ForceStopNotification assigns it; UpdateNotification and CompleteNotification
        /// dereference it.
        /// </summary>
        Notification.Builder notificationObject;
        /// <summary>
        /// Each player is created on the first use of its cue and reused until
        /// ReleaseNotificationSounds releases it and sets it to null.
        /// </summary>
        MediaPlayer setPlayer, restPlayer, completePlayer, readyPlayer;
        TextToSpeech speaker;
        /// <summary>
        /// Text waiting for the TextToSpeech engine; OnInit speaks it once the engine created in
        /// SpeakWords is ready.
        /// </summary>
        string toSpeak;

        public NotificationService()
        {
            Android.Util.Log.Debug("notif", "NotifService construct start 1");
            clockService = DependencyService.Get<IClockStateService>();
            // The cast applies to Ticks before the remainder, so the low 32 bits are read as a
            // signed int and the id falls between -999999 and 999999; for example, low bits worth
            // 1234567890 give 567890.
            notificationId = (int) DateTime.UtcNow.Ticks % 1000000;
        
            // Channels exist only from Android 8.0; on older versions each builder method sets
            // defaults on the notification instead.
            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O) {
                var notificationManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;

                // The group is registered on every construction, but a channel is created only
                // when the lookup returns null, so existing channels keep their current settings.
                var channelGroup = new NotificationChannelGroup(CHANNEL_GROUP, CHANNEL_GROUP);
                notificationManager.CreateNotificationChannelGroup(channelGroup);

                var channelNone = notificationManager.GetNotificationChannel(CHANNEL_ID_NONE);
                if (channelNone == null) {
                    // All channels use high importance, so cue and prompt notifications can appear
                    // as heads-up alerts.
                    channelNone = new NotificationChannel(CHANNEL_ID_NONE, CHANNEL_ID_NONE, NotificationImportance.High);
                    channelNone.EnableLights(true);
                    channelNone.EnableVibration(false);
                    channelNone.Group = CHANNEL_GROUP;
                    // This silent, non-vibrating channel carries the ongoing workout notification
                    // itself.
                    channelNone.SetSound(null, null);
                    notificationManager.CreateNotificationChannel(channelNone);
                }
                
                var channelSet = notificationManager.GetNotificationChannel(CHANNEL_ID_SET);
                if (channelSet == null) {
                    channelSet = new NotificationChannel(CHANNEL_ID_SET, CHANNEL_ID_SET, NotificationImportance.High);
                    channelSet.EnableLights(true);
                    channelSet.EnableVibration(false);
                    channelSet.Group = CHANNEL_GROUP;
                    channelSet.SetSound(null, null); // workaround to set handler channel specific sound
                    notificationManager.CreateNotificationChannel(channelSet);
                }

                var channelRest = notificationManager.GetNotificationChannel(CHANNEL_ID_REST);
                if (channelRest == null) {
                    channelRest = new NotificationChannel(CHANNEL_ID_REST, CHANNEL_ID_REST, NotificationImportance.High);
                    channelRest.EnableLights(true);
                    channelRest.EnableVibration(false);
                    channelRest.Group = CHANNEL_GROUP;
                    channelRest.SetSound(null, null); // workaround to set handler channel specific sound
                    notificationManager.CreateNotificationChannel(channelRest);
                }

                var channelComplete = notificationManager.GetNotificationChannel(CHANNEL_ID_COMPLETE);
                if (channelComplete == null) {
                    channelComplete = new NotificationChannel(CHANNEL_ID_COMPLETE, CHANNEL_ID_COMPLETE, NotificationImportance.High);
                    channelComplete.EnableLights(true);
                    channelComplete.EnableVibration(false);
                    channelComplete.Group = CHANNEL_GROUP;
                    channelComplete.SetSound(null, null); // workaround to set handler channel specific sound
                    notificationManager.CreateNotificationChannel(channelComplete);
                }

                var channelStillThere1 = notificationManager.GetNotificationChannel(CHANNEL_ID_STILLTHERE1);
                if (channelStillThere1 == null) {
                    channelStillThere1 = new NotificationChannel(CHANNEL_ID_STILLTHERE1, CHANNEL_ID_STILLTHERE1, NotificationImportance.High);
                    channelStillThere1.EnableLights(true);
                    // The still-there and come-back channels keep the system default sound and
                    // vibrate, unlike the cue channels.
                    channelStillThere1.EnableVibration(true);
                    channelStillThere1.Group = CHANNEL_GROUP;
                    notificationManager.CreateNotificationChannel(channelStillThere1);
                }

                var channelStillThere2 = notificationManager.GetNotificationChannel(CHANNEL_ID_STILLTHERE2);
                if (channelStillThere2 == null) {
                    channelStillThere2 = new NotificationChannel(CHANNEL_ID_STILLTHERE2, CHANNEL_ID_STILLTHERE2, NotificationImportance.High);
                    channelStillThere2.EnableLights(true);
                    channelStillThere2.EnableVibration(true);
                    channelStillThere2.Group = CHANNEL_GROUP;
                    notificationManager.CreateNotificationChannel(channelStillThere2);
                }

                var channelStillThere3 = notificationManager.GetNotificationChannel(CHANNEL_ID_STILLTHERE3);
                if (channelStillThere3 == null) {
                    channelStillThere3 = new NotificationChannel(CHANNEL_ID_STILLTHERE3, CHANNEL_ID_STILLTHERE3, NotificationImportance.High);
                    channelStillThere3.EnableLights(true);
                    channelStillThere3.EnableVibration(true);
                    channelStillThere3.Group = CHANNEL_GROUP;
                    notificationManager.CreateNotificationChannel(channelStillThere3);
                }

                var channelComeBack = notificationManager.GetNotificationChannel(CHANNEL_ID_COME_BACK);
                if (channelComeBack == null) {
                    channelComeBack = new NotificationChannel(CHANNEL_ID_COME_BACK, CHANNEL_ID_COME_BACK, NotificationImportance.High);
                    channelComeBack.EnableLights(true);
                    channelComeBack.EnableVibration(true);
                    channelComeBack.Group = CHANNEL_GROUP;
                    notificationManager.CreateNotificationChannel(channelComeBack);
                }
            }
        }

        /// <summary>
        /// With sound on, builds the set player if needed and reposts the notification on the set
        /// channel while the cue plays; the vibration runs either way.
        /// </summary>
        public void PlaySet(bool toPlaySound)
        {
            if (toPlaySound) {
                // Media usage routes the cue through the music stream, which is the stream
                // IsLowVolume measures.
                if (setPlayer == null) {
                    Android.Util.Log.Debug("notif", "setPlayer init 1");
                    setPlayer = MediaPlayer.Create(AndroidApplication.Context, AndroidResource.Raw.Set);
                    Android.Util.Log.Debug("notif", "setPlayer init 2");
                    setPlayer.SetVolume(1, 1);
                    Android.Util.Log.Debug("notif", "setPlayer init 3");
                    var setAudioBuilder = new AudioAttributes.Builder();
                    Android.Util.Log.Debug("notif", "setPlayer init 4");
                    var setAudioAttr = setAudioBuilder
                        .SetUsage(AudioUsageKind.Media)
                        .Build();
                    setPlayer.SetAudioAttributes(setAudioAttr);
                    Android.Util.Log.Debug("notif", "setPlayer init 5");
                    setPlayer.Looping = false;
                }
                Android.Util.Log.Debug("notif", "setPlayer init 7");
                UpdateNotification(AndroidResource.Raw.Set, CHANNEL_ID_SET, setPlayer);
            }

            Vibrate();
        }

        /// <summary>
        /// Same flow as PlaySet, with the rest sound and the rest channel.
        /// </summary>
        public void PlayRest(bool toPlaySound)
        {
            if (toPlaySound) {
                if (restPlayer == null) {
                    restPlayer = MediaPlayer.Create(AndroidApplication.Context, AndroidResource.Raw.Rest);
                    restPlayer.SetVolume(1, 1);

                    var restAudioAttr = new AudioAttributes.Builder()
                        .SetUsage(AudioUsageKind.Media)
                        .Build();
                    restPlayer.SetAudioAttributes(restAudioAttr);
                    restPlayer.Looping = false;
                }
                UpdateNotification(AndroidResource.Raw.Rest, CHANNEL_ID_REST, restPlayer);
            }
            
            Vibrate();
        }

        /// <summary>
        /// Marks the workout notification as finished, plays the completion sound if asked, then
        /// vibrates.
        /// </summary>
        public void PlayEnd(bool toPlaySound)
        {
            CompleteNotification(toPlaySound);
            Vibrate();
        }

        /// <summary>
        /// Gives one 100 ms buzz, using a VibrationEffect on Android 8 and later and the older
        /// millisecond overload before that.
        /// </summary>
        void Vibrate()
        {
            var vibrator = (Vibrator) AndroidApplication.Context.GetSystemService(global::Android.Content.Context.VibratorService);
            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O) {
                vibrator.Vibrate(VibrationEffect.CreateOneShot(100, VibrationEffect.DefaultAmplitude));
            } else {
                vibrator.Vibrate(100);
            }
        }

        /// <summary>
        /// Posts the ongoing workout notification with the current workout's group name and the
        /// clock summary; tapping it opens MainActivity. The builder made here is the one the cue
        /// methods later change.
        /// </summary>
        public void SetNotification()
        {
            var record = clockService.GetCurrentWorkout();

            var resultIntent = new Intent(AndroidApplication.Context, typeof(MainActivity));
            // Request code 0 with CancelCurrent replaces any earlier PendingIntent for
            // MainActivity that used code 0.
            var resultPendingIntent = PendingIntent.GetActivity(AndroidApplication.Context, 0, resultIntent, PendingIntentFlags.CancelCurrent);
            notificationObject = new Notification.Builder(AndroidApplication.Context)
                .SetSmallIcon(AndroidResource.Drawable.ic_notification)
                .SetContentTitle(record.GroupName)
                .SetContentText(clockService.GetNotificationSummary())
                .SetContentIntent(resultPendingIntent)
                .SetColor(PRIMARY_COLOR)
                .SetOngoing(true)
                .SetVisibility(NotificationVisibility.Public)
                .SetCategory("alarm");

            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O) {
                notificationObject.SetChannelId(CHANNEL_ID_NONE);
            } else {
#pragma warning disable CS0618
                // NotificationDefaults.All is Sound, Vibrate and Lights, so clearing two flags
                // leaves lights as the only default.
                notificationObject.SetDefaults(NotificationDefaults.All & ~NotificationDefaults.Sound & ~NotificationDefaults.Vibrate);
#pragma warning restore CS0618
            }
            
            var notificationManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
            notificationManager.Notify(notificationId, notificationObject.Build());
        }

        /// <summary>
        /// When channelId is non-empty, refreshes the summary, moves the shared builder to that
        /// channel on Android 8 and later, and reposts it. A null or blank channel skips the
        /// repost, and in every case the given player is started.
        /// </summary>
        void UpdateNotification(int soundResourceId, string channelId, MediaPlayer mPlayer)
        {
            Android.Util.Log.Debug("Notif", "UpdateNotification 1");
            if (!string.IsNullOrWhiteSpace(channelId)) {
                notificationObject.SetContentText(clockService.GetNotificationSummary());
                if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O) {
                    notificationObject.SetChannelId(channelId);
                }
                Android.Util.Log.Debug("Notif", "UpdateNotification 2");
                var notificationManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
                notificationManager.Notify(notificationId, notificationObject.Build());
            }
            Android.Util.Log.Debug("Notif", "UpdateNotification 3");
            // The player must not be null, because it is started on every call.
            mPlayer.Start();
            Android.Util.Log.Debug("Notif", "UpdateNotification 4");
        }

        /// <summary>
        /// Turns the shared notification into one the user can dismiss and that cancels itself when
        /// tapped, then reposts it on the complete channel. The completion sound plays only when
        /// toPlaySound is true, which is the default.
        /// </summary>
        public void CompleteNotification(bool toPlaySound = true)
        {
            notificationObject
                .SetOngoing(false)
                .SetAutoCancel(true);
            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O) {
                notificationObject.SetChannelId(CHANNEL_ID_COMPLETE);
            }

            var notificationManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
            notificationManager.Notify(notificationId, notificationObject.Build());

            if (!toPlaySound) return;
            if (completePlayer == null) {
                completePlayer = MediaPlayer.Create(AndroidApplication.Context, AndroidResource.Raw.Complete);
                var completeAudioBuilder = new AudioAttributes.Builder();
                completePlayer.SetVolume(1, 1);
                completePlayer.Looping = false;
                completePlayer.SetAudioAttributes(completeAudioBuilder.SetUsage(AudioUsageKind.Media).Build());
            }

            completePlayer.Start();
        }

        /// <summary>
        /// Removes whatever notification is posted under this instance's id; the reminder alarm is
        /// cancelled separately by ClearScheduledNotification.
        /// </summary>
        public void ClearNotification()
        {
            var notificationManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
            notificationManager.Cancel(notificationId);
        }

        public void PlayReady(bool toPlaySound)
        {
            if (toPlaySound) {
                Android.Util.Log.Debug("notif", "To Play");
                if (readyPlayer == null) {
                    Android.Util.Log.Debug("notif", "readyPlayer init 1");
                    readyPlayer = MediaPlayer.Create(AndroidApplication.Context, AndroidResource.Raw.Ready);
                    Android.Util.Log.Debug("notif", "readyPlayer init 2");
                    readyPlayer.SetVolume(1, 1);

                    Android.Util.Log.Debug("notif", "readyPlayer init 3");
                    var readyAudioBuilder = new AudioAttributes.Builder();
                    Android.Util.Log.Debug("notif", "readyPlayer init 4");
                    readyPlayer.SetAudioAttributes(readyAudioBuilder.SetUsage(AudioUsageKind.Media).Build());
                    Android.Util.Log.Debug("notif", "readyPlayer init 5");
                    readyPlayer.Looping = false;
                }
                Android.Util.Log.Debug("notif", "readyPlayer init 8");
                // A null channel makes UpdateNotification skip the repost, so the ready cue only
                // plays its sound and leaves the notification unchanged.
                UpdateNotification(AndroidResource.Raw.Ready, null, readyPlayer);
            }
            
            Vibrate();
        }

        /// <summary>
        /// Replaces the shared builder with a prompt the user can dismiss, posted under the workout
        /// id so it takes the workout notification's place.
        /// </summary>
        public void StillThereNotification(int time)
        {
            var resultIntent = new Intent(AndroidApplication.Context, typeof(MainActivity));
            var resultPendingIntent = PendingIntent.GetActivity(AndroidApplication.Context, 0, resultIntent, PendingIntentFlags.CancelCurrent);

            notificationObject = new Notification.Builder(AndroidApplication.Context)
                .SetSmallIcon(AndroidResource.Drawable.ic_notification)
                .SetContentTitle(App.Translation.Translate("AreYouStillThere"))
                .SetContentText(App.Translation.Translate("YouHaventInteractedForAWhile"))
                .SetContentIntent(resultPendingIntent)
                .SetColor(PRIMARY_COLOR)
                .SetOngoing(false)
                .SetVisibility(NotificationVisibility.Public)
                .SetCategory("alarm");

            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O) {
                // A time of 2 picks the second still-there channel, and any other value, such as 1
                // or 3, picks the first.
                notificationObject.SetChannelId(time == 2 ? CHANNEL_ID_STILLTHERE2 : CHANNEL_ID_STILLTHERE1);
            } else {
                #pragma warning disable CS0618
                notificationObject.SetDefaults(NotificationDefaults.All & ~NotificationDefaults.Sound & ~NotificationDefaults.Vibrate);
                #pragma warning restore CS0618
            }

            var notificationManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
            notificationManager.Notify(notificationId, notificationObject.Build());

            LogUtil.LogEvent("StillThereNotification", new Dictionary<string, string>() { {"time", time.ToString()} });
        }

        /// <summary>
        /// Replaces the posted notification with a paused-stopwatch message on the third
        /// still-there channel, under the same id.
        /// </summary>
        public void ForceStopNotification()
        {
            var resultIntent = new Intent(AndroidApplication.Context, typeof(MainActivity));
            var resultPendingIntent = PendingIntent.GetActivity(AndroidApplication.Context, 0, resultIntent, PendingIntentFlags.CancelCurrent);

            notificationObject = new Notification.Builder(AndroidApplication.Context)
                .SetSmallIcon(AndroidResource.Drawable.ic_notification)
                .SetContentTitle("Your stopwatch is paused")
                .SetContentText("You haven't interacted with your stopwatch for a while. It is now paused to conserve power")
                .SetContentIntent(resultPendingIntent)
                .SetColor(PRIMARY_COLOR)
                .SetOngoing(false)
                .SetVisibility(NotificationVisibility.Public)
                .SetCategory("alarm");

            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.O) {
                notificationObject.SetChannelId(CHANNEL_ID_STILLTHERE3);
            } else {
                #pragma warning disable CS0618
                notificationObject.SetDefaults(NotificationDefaults.All & ~NotificationDefaults.Sound & ~NotificationDefaults.Vibrate);
                #pragma warning restore CS0618
            }

            var notificationManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
            notificationManager.Notify(notificationId, notificationObject.Build());

            LogUtil.LogEvent("ForceStopNotification");
        }

        /// <summary>
        /// TextToSpeech calls this once the engine is ready; the stored text is spoken then, with
        /// Flush dropping anything queued, and nothing is spoken on failure.
        /// </summary>
        public void OnInit(OperationResult status)
        {
            if (status == OperationResult.Success) {
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }

        /// <summary>
        /// The first call only creates the engine with this object as its init listener, and speech
        /// starts in OnInit; later calls speak at once. Calls made before init finishes overwrite
        /// toSpeak, so only the latest text is spoken.
        /// </summary>
        public void SpeakWords(string text)
        {
            toSpeak = text;
            if (speaker == null) {
                speaker = new TextToSpeech(AndroidApplication.Context, this);
            } else {
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }

        /// <summary>
        /// Frees the native players and sets them to null, so the next cue builds a fresh player.
        /// </summary>
        public void ReleaseNotificationSounds()
        {
            restPlayer?.Release();
            setPlayer?.Release();
            completePlayer?.Release();
            readyPlayer?.Release();

            restPlayer = null;
            setPlayer = null;
            completePlayer = null;
            readyPlayer = null;
        }

        /// <summary>
        /// Reports true when the music stream is at or below 20% of its range above the minimum,
        /// and false when no AudioManager is available.
        /// </summary>
        public bool IsLowVolume()
        {
            var audioManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.AudioService) as AudioManager;
            if (audioManager != null) {
                var currentVolume = audioManager.GetStreamVolume(Stream.Music);
                var minVolume = 0;
                if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.P) {
                    minVolume = audioManager.GetStreamMinVolume(Stream.Music);
                }
                var maxVolume = audioManager.GetStreamMaxVolume(Stream.Music);
                // Example: with minimum 0 and maximum 15 the threshold is 3, so volume 3 counts as
                // low and 4 does not; the minimum is read only from Android 9 and is 0 before
                // that.
                return currentVolume <= 0.2*(maxVolume - minVolume)+minVolume;
            } else return false;
        }

        public bool RegisterLocalNotification()
        {
            return false;
        }

        public void ClearScheduledNotification()
        {
            var alarmIntent = new Intent(AndroidApplication.Context, typeof(NotifBroadcastReceiver));
            // AlarmManager matches PendingIntents by receiver class and request code, not by
            // extras, so this rebuilt intent cancels the one scheduled by
            // ScheduleReminderNotification.
            var pIntent = PendingIntent.GetBroadcast(AndroidApplication.Context, COME_BACK_NOTIF_ID, alarmIntent, PendingIntentFlags.UpdateCurrent);

            var alarmManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.AlarmService) as AlarmManager;
            alarmManager.Cancel(pIntent);

            LogUtil.LogEvent("ClearScheduledNotification");
        }

        /// <summary>
        /// Builds the come-back notification now and passes it, with its id, to
        /// NotifBroadcastReceiver in the alarm intent's extras. UpdateCurrent means a later
        /// schedule replaces the extras of the pending one.
        /// </summary>
        public void ScheduleReminderNotification()
        {
            var resultIntent = new Intent(AndroidApplication.Context, typeof(MainActivity));
            var resultPendingIntent = PendingIntent.GetActivity(AndroidApplication.Context, 0, resultIntent, PendingIntentFlags.CancelCurrent);

            var reminderBuilder = new Notification.Builder(AndroidApplication.Context)
                .SetSmallIcon(AndroidResource.Drawable.ic_notification)
                .SetContentTitle(App.Translation.Translate("LetsWorkout"))
                .SetContentText(App.Translation.Translate("ConsistencyIsKey"))
                .SetContentIntent(resultPendingIntent)
                .SetColor(PRIMARY_COLOR)
                .SetOngoing(false)
                .SetVisibility(NotificationVisibility.Public)
                .SetCategory("alarm");

            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O) {
                reminderBuilder.SetChannelId(CHANNEL_ID_COME_BACK);
            } else {
                #pragma warning disable CS0618
                reminderBuilder.SetDefaults(NotificationDefaults.All & ~NotificationDefaults.Sound & ~NotificationDefaults.Vibrate);
                #pragma warning restore CS0618
            }

            var notification = reminderBuilder.Build();

            var notificationIntent = new Intent(AndroidApplication.Context, typeof(NotifBroadcastReceiver));
            notificationIntent.PutExtra(NotifBroadcastReceiver.NOTIFICATION_ID, COME_BACK_NOTIF_ID);
            notificationIntent.PutExtra(NotifBroadcastReceiver.NOTIFICATION, notification);
            var pIntent = PendingIntent.GetBroadcast(AndroidApplication.Context, COME_BACK_NOTIF_ID, notificationIntent, PendingIntentFlags.UpdateCurrent);

            // The alarm fires at 09:00 local time seven days after today; for example, a call at
            // any time on a Monday targets 09:00 the following Monday. That local time is
            // converted to UTC and then to Unix milliseconds.
            var futureDay = DateTime.Today.AddDays(7);
            var triggerTime = futureDay.AddHours(9);
            var utc = triggerTime.ToUniversalTime();
            var offset = new DateTimeOffset(utc);
            var millis = offset.ToUnixTimeMilliseconds();

            var alarmManager = AndroidApplication.Context.GetSystemService(global::Android.Content.Context.AlarmService) as AlarmManager;
            // RtcWakeup wakes the device at that wall-clock time, and Set lets newer Android
            // versions deliver the alarm inexactly.
            alarmManager.Set(AlarmType.RtcWakeup, millis, pIntent);

            LogUtil.LogEvent("ReminderNotification", new Dictionary<string, string>() { {"time", millis.ToString()} });
        }
    }
}
