// Stand-in for Android.Widget.Toast (Mono.Android): a shown toast is printed "[toast] text".
using Android.Content;
using Android.OS;

namespace Android.Widget
{
    public enum ToastLength
    {
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public virtual void Show() => Shown.Line("toast", text);
    }
}
