using System.Diagnostics;
using System.Text.RegularExpressions;

namespace FitMate.Tests
{
    // the stand-in server, started once for the test run on a free loopback port; the app is pointed at it as the README says
    public static class Server
    {
        static readonly Lazy<Process> process = new Lazy<Process>(Start);
        static readonly List<string> output = new List<string>();
        static string url;

        public static string Url
        {
            get
            {
                _ = process.Value;
                return url;
            }
        }

        static Process Start()
        {
            var baseDirectory = AppContext.BaseDirectory;
            var configuration = new DirectoryInfo(baseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            var dll = Path.GetFullPath(Path.Combine(baseDirectory, "../../../../../stubs/Server/bin", configuration, "net10.0/FitMate.Server.dll"));
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:0") { RedirectStandardOutput = true, UseShellExecute = false };
            var started = Process.Start(info);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => started.Kill();
            var listening = new TaskCompletionSource<string>();
            started.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (output)
                    output.Add(e.Data);
                var match = Regex.Match(e.Data, @"Now listening on: (http://\S+)");
                if (match.Success)
                    listening.TrySetResult(match.Groups[1].Value);
            };
            started.BeginOutputReadLine();
            if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("the server did not start");
            url = listening.Task.Result;
            Environment.SetEnvironmentVariable("FITMATE_SERVER_URL", url);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", url + "/");
            return started;
        }

        // the code the server "e-mailed" to the address last
        public static string CodeFor(string email)
        {
            for (var i = 0; i < 100; i++)
            {
                lock (output)
                {
                    var line = output.LastOrDefault(l => l.StartsWith($"[mail] {email} code "));
                    if (line != null)
                        return line.Split(' ').Last();
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException($"no code for {email}");
        }

        public static string NewEmail() => $"u{Guid.NewGuid():N}@example.com";
    }
}
