// Stand-in for Android.Media (Mono.Android): sounds from the app's raw resources (a started one is printed
// "[sound] name") and the device's media and notification volumes.
using Android.Content;
using Android.OS;

namespace Android.Media
{
    public enum Stream
    {
        Music = 3,
        Notification = 5
    }

    public enum AudioUsageKind
    {
        Media = 1
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public virtual Builder SetUsage(AudioUsageKind usage) => this;

            public virtual AudioAttributes Build() => new AudioAttributes();
        }
    }

    public class AudioManager : Java.Lang.Object
    {
        // The notification stream as a phone leaves it: 5 of 7.
        public virtual int GetStreamVolume(Stream streamType) => 5;

        public virtual int GetStreamMinVolume(Stream streamType) => 0;

        /// <summary>
        /// Gives 7 for every stream, unlike Android, where the maximum depends on the stream.
        /// </summary>
        public virtual int GetStreamMaxVolume(Stream streamType) => 7;
    }

    public class MediaPlayer : Java.Lang.Object
    {
        string name;

        public virtual bool Looping { get; set; }

        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer { name = context.Resources.GetResourceEntryName(resid) };

        public virtual void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public virtual void SetAudioAttributes(AudioAttributes attributes)
        {
        }

        public virtual void Start() => Shown.Line("sound", name);

        public virtual void Release()
        {
        }
    }
}
