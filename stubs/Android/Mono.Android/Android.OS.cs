// Stand-in for Android.OS (Mono.Android): the device's Android version, bundles, parcels, binders and its vibrator
// (a vibration is printed "[vibrate] N ms").
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        internal long Milliseconds;

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Milliseconds = milliseconds };
    }

    public class Vibrator : Java.Lang.Object
    {
        public virtual void Vibrate(VibrationEffect vibe) => Vibrate(vibe.Milliseconds);

        public virtual void Vibrate(long milliseconds) => Shown.Line("vibrate", milliseconds + " ms");
    }
}
