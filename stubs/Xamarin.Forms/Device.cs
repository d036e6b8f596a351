// Stand-in for Xamarin.Forms' Device (RuntimePlatform = Android, a main-thread queue that the device runner
// pumps), MessagingCenter (keyed by message and sender type, delivered at once) and Command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        static readonly Queue<Action> queue = new Queue<Action>();
        static int mainThreadId = -1;

        /// <summary>
        /// This stub is fixed to Android, unlike Xamarin.Forms, which reports the platform it runs
        /// on.
        /// </summary>
        public static string RuntimePlatform => Android;

        /// <summary>
        /// Queued actions run only when PumpMainThread is called, unlike Xamarin.Forms, which posts
        /// to the platform's UI thread. Until the first pump IsInvokeRequired is false on every
        /// thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            lock (queue)
                queue.Enqueue(action);
        }

        // True on any thread but the one that pumps the queue.
        public static bool IsInvokeRequired => mainThreadId != -1 && Thread.CurrentThread.ManagedThreadId != mainThreadId;

        // Called by the device runner (or a test) on its main thread: makes it the main thread, with a
        // SynchronizationContext so that awaits in UI code come back through the queue, and runs every queued
        // action (also those queued meanwhile). Returns how many ran.
        public static int PumpMainThread()
        {
            if (mainThreadId == -1)
                mainThreadId = Thread.CurrentThread.ManagedThreadId;
            if (!(SynchronizationContext.Current is MainThreadContext))
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            var count = 0;
            while (true)
            {
                Action action;
                lock (queue)
                {
                    if (queue.Count == 0)
                        return count;
                    action = queue.Dequeue();
                }
                action();
                count++;
            }
        }

        internal static void RunOnMainThread(Action action)
        {
            if (IsInvokeRequired)
                BeginInvokeOnMainThread(action);
            else
                action();
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (!IsInvokeRequired)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        d(state);
                        done.Set();
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public object Subscriber;
            public string Message;
            public Type SenderType;
            public object Source;
            public Action<object> Callback;
        }

        /// <summary>
        /// Subscribers are held strongly until unsubscribed or cleared, unlike Xamarin.Forms'
        /// MessagingCenter, which holds them weakly.
        /// </summary>
        static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription
                {
                    Subscriber = subscriber,
                    Message = message,
                    SenderType = typeof(TSender),
                    Source = source,
                    Callback = sender => callback((TSender)sender)
                });
            }
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.SenderType == typeof(TSender));
        }

        // A new start of the app in the same process (the device runner's next phone) begins with no subscribers.
        public static void ClearSubscriptions()
        {
            lock (subscriptions)
                subscriptions.Clear();
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            List<Subscription> targets;
            lock (subscriptions)
                targets = subscriptions.Where(s => s.Message == message && s.SenderType == typeof(TSender) && (s.Source == null || s.Source == sender)).ToList();
            foreach (var subscription in targets)
                subscription.Callback(sender);
        }
    }

    public sealed class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action execute) : this(o => execute())
        {
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
        }

        /// <summary>
        /// A null execute is not checked here, unlike Xamarin.Forms, which throws
        /// ArgumentNullException. This stub fails only when Execute is called.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public void Execute(object parameter) => execute(parameter);
    }
}
