// Stands in for the phone and its screen: the device runner's console. It installs and starts FitMate's MainLauncher
// activity, prints the screen, then reads one command a line from standard input and prints the screen after each:
//   dotnet run --project stubs/Android/Device -- [--data <folder>] [--version-code N] [--version-name X]
// --data is the app's private storage (a new folder is a new install; default: a new temporary folder).
// Commands: tap <x:Name or text> [n: the n-th of that name], type <x:Name or placeholder> <text>, pick <x:Name> <item>,
// toggle <x:Name>, answer <button>, prompt <text>, back, wait <seconds>, sleep, resume, alarm (the alarm set goes off), quit.
using System;

namespace FitMate.Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            string data = null;
            var versionCode = 1;
            var versionName = "1.0";
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--data" && value != null)
                    data = args[++i];
                else if (args[i] == "--version-code" && int.TryParse(value, out versionCode))
                    i++;
                else if (args[i] == "--version-name" && value != null)
                    versionName = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: FitMate.Device [--data <folder>] [--version-code N] [--version-name X]");
                    return 2;
                }
            }
            var phone = new Phone();
            try
            {
                Console.Write(phone.Start(data, versionCode, versionName));
            }
            catch (InvalidOperationException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line.Trim());
                Console.Write(phone.Run(line));
            }
            if (!phone.Ended)
                Console.Write(phone.Run("quit"));
            return 0;
        }
    }
}
