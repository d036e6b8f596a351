using System.Diagnostics;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.FitMate.Forms.Droid.Services;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FitMate.Tests
{
    // a phone's private storage: a new data folder is a new install, and each call starts the data layer afresh on it.
    // Environment.SpecialFolder.Personal is the data folder's Documents here, as .NET finds it under HOME.
    public static class Phone
    {
        // the app reads the server's address once, so every test points it at the test's server first
        public static string NewDataFolder()
        {
            // Reading Url starts the run's server once, and that sets FITMATE_SERVER_URL and
            // AWS_ENDPOINT_URL in this process before any app code reads them.
            _ = Server.Url;
            FitMate.Device.Phone.EndCurrent();
            // A new GUID folder per call, so no install ever sees another test's data.
            var folder = Path.Combine(Path.GetTempPath(), "fitmate-tests", Guid.NewGuid().ToString("N"));
            // Personal resolves to HOME/Documents, so the data layer's files land in this folder.
            Directory.CreateDirectory(Path.Combine(folder, "Documents"));
            return folder;
        }

        // the runner as its own program (a new app process) on a new data folder, pointed at a server; returns all it printed
        public static string RunAsProgram(string options, string serverUrl, params string[] commands)
        {
            var runner = Path.Combine(AppContext.BaseDirectory, "FitMate.Device.dll");
            var info = new ProcessStartInfo("dotnet", $"\"{runner}\" --data \"{NewDataFolder()}\" {options}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // Set explicitly so the child talks to the given server, which may be an OtherServer
            // and not the run's one.
            info.Environment["FITMATE_SERVER_URL"] = serverUrl;
            info.Environment["AWS_ENDPOINT_URL"] = serverUrl + "/";
            using var device = Process.Start(info);
            // Output is read asynchronously before any input is written, so a full output pipe
            // cannot stall the child while commands are still being sent.
            var output = device.StandardOutput.ReadToEndAsync();
            foreach (var command in commands)
            {
                device.StandardInput.WriteLine(command);
            }
            // Closing input ends the command list; the child then has 120000 ms (two minutes) to
            // exit.
            device.StandardInput.Close();
            Xunit.Assert.True(device.WaitForExit(120000));
            return output.Result;
        }

        public static void StartDataLayer(string dataFolder)
        {
            // HOME is process-wide, which is why test parallelization is turned off for the whole
            // assembly.
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            DependencyService.Register<ILocalStorageService, LocalStorageService>();
            DependencyService.Register<ISQLService, SQLService>();
            DependencyService.Register<IWorkoutRepository, WorkoutRepository>();
            DependencyService.Register<IWorkoutHistoryRepository, WorkoutHistoryRepository>();
            DependencyService.Register<IExerciseRepository, ExerciseRepository>();
            DependencyService.Register<IExerciseHistoryRepository, ExerciseHistoryRepository>();
            DependencyService.Register<IShadowRepository, ShadowRepository>();
            DependencyService.Register<ISettingsRepository, SettingsRepository>();
            DependencyService.Register<IPlatformSpecificService, PlatformSpecificService>();
            DependencyService.Register<IWearService, WearService>();
            DependencyService.Register<IAWSService, AWSService>();
        }
    }
}
