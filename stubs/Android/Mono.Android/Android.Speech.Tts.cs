// Stand-in for Android.Speech.Tts (Mono.Android): the text-to-speech engine is ready once bound (its init listener is
// called back with success on the main thread a moment later) and what it speaks is printed "[speak] text".
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Success = 0
    }

    public enum QueueMode
    {
        Flush = 0
    }

    public class TextToSpeech : Java.Lang.Object
    {
        public TextToSpeech(Context context, IOnInitListener listener) =>
            Task.Delay(50).ContinueWith(_ => Looper.Post(() => listener.OnInit(OperationResult.Success)));

        public virtual OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            Shown.Line("speak", text);
            return OperationResult.Success;
        }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }
    }
}
