// Stand-in for AndroidHUD.AndHUD (AndHUD): the loading spinner, printed "[loading] shown" / "[loading] dismissed".
using Android.Content;
using Android.OS;

namespace AndroidHUD
{
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public void Show(Context context, string status = null) => Shown.Line("loading", status ?? "shown");

        public void Dismiss(Context context = null) => Shown.Line("loading", "dismissed");
    }
}
