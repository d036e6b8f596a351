// Stands in for the phone: it installs the app in a data folder (its private storage), starts the activity marked
// MainLauncher = true through its lifecycle on the phone's main thread, and takes the user's commands (tap, type, pick,
// toggle, answer, prompt, back, wait, sleep, resume, alarm, quit), each followed by what the phone shows: the lines the
// device printed meanwhile ([toast] ..., [notification] ...) and the screen. The console program and the tests both
// drive the app through this class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Activity = Android.App.Activity;
using FormsApplication = Xamarin.Forms.Application;

namespace FitMate.Device
{
    public sealed class Phone
    {
        static readonly BlockingCollection<Action> mainThread = new BlockingCollection<Action>();
        static Phone current;
        static Type mainActivity;
        Activity activity;
        bool onScreen;

        static Phone()
        {
            new Thread(() =>
            {
                foreach (var action in mainThread.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "main" }.Start();
        }

        // The app's exceptions seen so far (each is also printed on standard error).
        public List<Exception> Errors { get; } = new List<Exception>();

        public bool Ended { get; private set; }

        // Installs the app in dataFolder (a new folder is a new install; null: a new temporary folder) and starts it.
        // Returns what the phone shows.
        public string Start(string dataFolder = null, int versionCode = 1, string versionName = "1.0")
        {
            return OnMainThread(() =>
            {
                current?.Quit();
                current = this;
                Ended = false;
                dataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(Path.GetTempPath(), "fitmate-" + Guid.NewGuid().ToString("N")));
                Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
                Environment.SetEnvironmentVariable("HOME", dataFolder);
                PackageManager.Installed = new PackageInfo { PackageName = PackageManager.Installed.PackageName, VersionCode = versionCode, VersionName = versionName };
                Pump();
                MessagingCenter.ClearSubscriptions();
                FormsApplication.Current = null;
                var type = mainActivity ??= FindMainActivity() ?? throw new InvalidOperationException("No activity with [Activity(MainLauncher = true)] next to the runner");
                Call(() => activity = (Activity)Activator.CreateInstance(type));
                if (activity != null)
                {
                    Lifecycle("OnCreate", (object)null);
                    Resume("OnStart", "OnResume");
                }
                Settle();
                return null;
            });
        }

        // Runs one command line; returns what the phone shows after it, or one line when the command found nothing.
        public string Run(string command) => OnMainThread(() =>
        {
            Pump();
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var result = Execute(parts[0], rest);
            Settle();
            return result;
        });

        // What the phone shows now.
        public string Screen() => OnMainThread(() => null);

        string Execute(string verb, string rest)
        {
            var screen = new Screen();
            var alert = Alert.Current;
            if (Ended)
                return "The app is closed.";
            if (!onScreen && verb != "wait" && verb != "resume" && verb != "alarm" && verb != "quit")
                return "The app is not on screen.";
            switch (verb)
            {
                case "":
                    return null;
                case "tap":
                case "type":
                case "pick":
                case "toggle":
                    if (alert != null)
                        return "An alert is open: answer it first.";
                    return verb == "tap" ? screen.Tap(rest, Call) : verb == "type" ? screen.Type(rest, Call) : verb == "pick" ? screen.Pick(rest, Call) : screen.Toggle(rest, Call);
                case "answer":
                    if (alert == null)
                        return "No alert is open.";
                    if (rest != alert.Cancel && !alert.Buttons.Contains(rest))
                        return $"The alert has no button \"{rest}\".";
                    Call(() => alert.Answer(rest));
                    return null;
                case "prompt":
                    if (alert?.IsPrompt != true)
                        return "No prompt is open.";
                    alert.Text = rest;
                    Call(() => alert.Answer(alert.Buttons[0]));
                    return null;
                case "back":
                    Back(alert);
                    return null;
                case "wait":
                    if (!double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                        return $"Not a number of seconds: \"{rest}\".";
                    var clock = Stopwatch.StartNew();
                    while (clock.Elapsed.TotalSeconds < seconds)
                    {
                        if (Pump() == 0)
                            Thread.Sleep(10);
                    }
                    return null;
                case "sleep":
                    Pause();
                    return null;
                case "resume":
                    if (onScreen)
                        return "The app is on screen already.";
                    Resume("OnRestart", "OnStart", "OnResume");
                    return null;
                case "alarm":
                    var wentOff = false;
                    Call(() => wentOff = Android.App.AlarmManager.GoOff());
                    return wentOff ? null : "No alarm is set.";
                case "quit":
                    Quit();
                    return "";
                default:
                    return $"Unknown command \"{verb}\".";
            }
        }

        // The back key: it closes an open dialog or popup, else goes to Forms (the page, then the navigation and
        // modal stacks); when nothing takes it, the activity's own back closes the app's screen.
        void Back(Alert alert)
        {
            if (alert != null)
            {
                if (alert.Cancel != null)
                    Call(() => alert.Answer(alert.Cancel));
                return;
            }
            var popup = SfPopupLayout.Floating.LastOrDefault();
            if (popup != null)
            {
                Call(popup.Dismiss);
                return;
            }
            var handled = false;
            Call(() => handled = FormsApplication.Current?.SendBackButtonPressed() == true);
            if (handled || !onScreen)
                return;
            Call(activity.OnBackPressed);
            Pause();
        }

        void Pause()
        {
            onScreen = false;
            Lifecycle("OnPause");
            Lifecycle("OnStop");
        }

        void Resume(params string[] steps)
        {
            onScreen = true;
            foreach (var step in steps)
                Lifecycle(step);
        }

        // The app is closed: it leaves the screen, its dialogs and popups are dismissed and what it queued runs out.
        void Quit()
        {
            if (Ended)
                return;
            Ended = true;
            if (onScreen)
                Pause();
            for (var i = 0; i < 20 && Alert.Current is Alert alert; i++)
            {
                Call(() => alert.Answer(alert.Cancel ?? alert.Buttons.First()));
                Pump();
            }
            foreach (var popup in SfPopupLayout.Floating)
                Call(popup.Dismiss);
            Call(Android.Content.Context.DestroyServices);
            Settle();
        }

        // Ends the phone that is running, if any, as its app's process ends.
        public static void EndCurrent() => OnMainThread(() =>
        {
            current?.Quit();
            return "";
        });

        // Calls an activity lifecycle method (protected on Android: the system calls them).
        void Lifecycle(string name, params object[] arguments)
        {
            if (activity == null)
                return;
            var method = typeof(Activity).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (method != null)
                Call(() => method.Invoke(activity, arguments.Length == 0 ? null : arguments));
        }

        // Runs the app's code; an exception is the app's crash: printed, kept, and the phone goes on.
        void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Report(ex);
            }
        }

        void Report(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            Errors.Add(ex);
            Console.Error.WriteLine("[crash] " + ex);
        }

        int Pump()
        {
            try
            {
                return Xamarin.Forms.Device.PumpMainThread();
            }
            catch (Exception ex)
            {
                Report(ex);
                return 1;
            }
        }

        // Runs the main-thread queue until the app has been idle for a moment (nothing posted to the main thread and no
        // background work item waiting), letting background work post back; an app that keeps working (a running clock)
        // is shown after 1.5 s, and while the screen shows a running activity indicator it waits up to 10 s.
        void Settle()
        {
            var quiet = Stopwatch.StartNew();
            var total = Stopwatch.StartNew();
            while (true)
            {
                var worked = Pump() > 0;
                if (!worked)
                    Thread.Sleep(10);
                if (worked || ThreadPool.PendingWorkItemCount > 0)
                    quiet.Restart();
                if ((quiet.ElapsedMilliseconds >= 400 || total.ElapsedMilliseconds >= 1500) && (!new Screen().Busy || total.ElapsedMilliseconds >= 10000))
                    return;
            }
        }

        // Runs a step on the phone's main thread, the lines the device prints meanwhile kept; returns those lines and
        // then the step's own line, or the screen when it has none.
        static string OnMainThread(Func<string> step)
        {
            string text = null;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                mainThread.Add(() =>
                {
                    var console = Console.Out;
                    var printed = new StringWriter();
                    Console.SetOut(TextWriter.Synchronized(printed));
                    try
                    {
                        var line = step();
                        text = line == null ? new Screen().Text(current?.onScreen == true) : line == "" ? "" : line + Environment.NewLine;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        Console.SetOut(console);
                    }
                    text = printed + text;
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return text;
        }

        // The app's activity: in an assembly next to the runner that uses Mono.Android.
        static Type FindMainActivity()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception)
                {
                    continue;
                }
                if (!assembly.GetReferencedAssemblies().Any(name => name.Name == "Mono.Android"))
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                var type = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
