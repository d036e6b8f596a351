using System.Diagnostics;
using System.Text.RegularExpressions;

namespace FitMate.Tests
{
    // the stand-in server, started once for the test run on a free loopback port; the app is pointed at it as the README says
    public static class Server
    {
        /// <summary>
        /// Lazy starts the server at most once, on the first Url or CodeFor, even when called from
        /// several threads.
        /// </summary>
        static readonly Lazy<OtherServer> server = new Lazy<OtherServer>(Start);

        public static string Url => server.Value.Url;

        static OtherServer Start()
        {
            var started = new OtherServer("");
            // No test disposes the run's server, so it is killed when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => started.Dispose();
            // Set in this process so the in-process app and every child process started later
            // inherit the address.
            Environment.SetEnvironmentVariable("FITMATE_SERVER_URL", started.Url);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", started.Url + "/");
            return started;
        }

        // the code the server "e-mailed" to the address last
        public static string CodeFor(string email) => server.Value.CodeFor(email);

        public static string NewEmail() => $"u{Guid.NewGuid():N}@example.com";
    }

    // a stand-in server process started with options of its own (a code lifetime, the latest app version); the run's
    // server is one, and a test that needs the server otherwise starts another that ends with the test
    public sealed class OtherServer : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public string Url { get; }

        public OtherServer(string options)
        {
            var baseDirectory = AppContext.BaseDirectory;
            // The test binaries sit in bin/<configuration>/net10.0; for example,
            // .../bin/Debug/net10.0/ gives "Debug", so the server comes from the same
            // configuration's build.
            var configuration = new DirectoryInfo(baseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            // Five levels up from net10.0 (past Debug, bin, FitMate.Tests, tests) is the folder
            // holding both tests and the server project.
            var dll = Path.GetFullPath(Path.Combine(baseDirectory, "../../../../../stubs/Server/bin", configuration, "net10.0/FitMate.Server.dll"));
            // Port 0 lets the OS pick a free port; the real address is read back from the server's
            // log.
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:0 {options}") { RedirectStandardOutput = true, UseShellExecute = false });
            var listening = new TaskCompletionSource<string>();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                // The handler runs on a reader thread while CodeFor reads the list.
                lock (output)
                    output.Add(e.Data);
                var match = Regex.Match(e.Data, @"Now listening on: (http://\S+)");
                if (match.Success)
                    listening.TrySetResult(match.Groups[1].Value);
            };
            process.BeginOutputReadLine();
            if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
            {
                // The process is killed before throwing, so a failed start leaves none behind.
                Dispose();
                throw new TimeoutException("the server did not start");
            }
            Url = listening.Task.Result;
        }

        public string CodeFor(string email)
        {
            // 100 tries 50 ms apart gives about five seconds for the mail line to appear.
            for (var i = 0; i < 100; i++)
            {
                lock (output)
                {
                    // The last matching line wins, so a code sent again replaces an earlier one;
                    // the code is the line's last word.
                    var line = output.LastOrDefault(l => l.StartsWith($"[mail] {email} code "));
                    if (line != null)
                        return line.Split(' ').Last();
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException($"no code for {email}");
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
