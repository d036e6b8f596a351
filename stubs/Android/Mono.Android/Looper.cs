// Stand-in for the phone's main looper and its screen/speaker output: what Android runs later on its main thread
// is posted to the main thread's SynchronizationContext (the runner's queue, taken where the first activity is made),
// else run in order on a pool thread; what the device shows or plays is printed as one line "[kind] text".
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    internal static class Looper
    {
        static readonly object locker = new object();
        static Task last = Task.CompletedTask;

        public static SynchronizationContext Main { get; set; }

        public static void Post(Action action)
        {
            var context = Main ?? SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => action(), null);
                return;
            }
            lock (locker)
                last = last.ContinueWith(_ => Run(action), TaskScheduler.Default);
        }

        public static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
    }

    internal static class Shown
    {
        public static void Line(string kind, string text) => Console.WriteLine(("[" + kind + "] " + text).TrimEnd());
    }
}
