// Host (Unity's part): `dotnet run --project host [--set key=value ...]` starts the game and reads the player's lines.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameHost.ApplySettings(args);
            var host = new GameHost(Console.Out);
            host.Start();
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected && line.Trim().Length > 0) Console.WriteLine("> " + line.Trim());
                if (!host.Execute(line)) break;
            }
            if (!host.Quit) host.Execute("quit");
            // The emulator core's thread would keep the process alive; the app has quit, so the process ends here.
            Environment.Exit(0);
            return 0;
        }
    }
}
