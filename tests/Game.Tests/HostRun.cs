using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Game.Tests
{
    /// <summary>Runs the program as a player does: host/ in its own process, fed typed lines, with what it prints
    /// returned. Each run gets a fresh data folder unless one is given.</summary>
    public static class HostRun
    {
        static readonly string Bin = AppContext.BaseDirectory;

        public static string NewDataFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Plays the lines; settings are "key=value" pairs laid over host/settings.json.</summary>
        public static string Play(string[] settings, params string[] lines)
        {
            var env = new Dictionary<string, string>();
            foreach (string s in settings) { int i = s.IndexOf('='); env[s.Substring(0, i)] = s.Substring(i + 1); }
            if (!env.ContainsKey("dataFolder")) env["dataFolder"] = NewDataFolder();
            return Run(env, string.Join("\n", lines) + "\nquit\n", 240);
        }

        public static string Play(params string[] lines) { return Play(new string[0], lines); }

        /// <summary>Starts a built program (Host.dll, Server.dll) in the project folder, its settings laid over
        /// host/settings.json, with its input and output redirected.</summary>
        internal static Process Start(string dll, IDictionary<string, string> env)
        {
            var psi = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(Bin, dll) + "\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false, WorkingDirectory = StandIn.Settings.Root,
            };
            foreach (var kv in env) psi.Environment[kv.Key] = kv.Value;
            return Process.Start(psi);
        }

        static string Run(Dictionary<string, string> env, string input, int seconds)
        {
            if (Server.Port != null && !env.ContainsKey("serverPort")) { env["serverPort"] = Server.Port; env["socketPort"] = Server.SocketPort; }
            using (Process p = Start("Host.dll", env))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                if (!p.WaitForExit(seconds * 1000)) { p.Kill(true); throw new TimeoutException("host did not finish:\n" + output.Result); }
                return output.Result + "\n--- log ---\n" + err.Result;
            }
        }
    }

    /// <summary>The game's server stand-in, started once for the tests that need it.</summary>
    public static class Server
    {
        static OwnServer shared;
        static readonly object gate = new object();
        internal static string Port { get { return shared?.Port; } }
        internal static string SocketPort { get { return shared?.SocketPort; } }

        public static void Ensure()
        {
            lock (gate)
            {
                if (shared != null) return;
                shared = new OwnServer();
                AppDomain.CurrentDomain.ProcessExit += (s, e) => shared.Dispose();
            }
        }
    }

    /// <summary>A server stand-in process on free ports of 127.0.0.1, with its own data folder and settings; tests that
    /// change the server's settings or files start one of their own.</summary>
    public sealed class OwnServer : IDisposable
    {
        readonly Process process;
        public readonly string Port = FreePort(), SocketPort = FreePort(), Folder = HostRun.NewDataFolder();

        public OwnServer(params string[] settings)
        {
            var env = new Dictionary<string, string> { ["serverPort"] = Port, ["socketPort"] = SocketPort, ["serverDataFolder"] = Folder };
            foreach (string kv in settings) env[kv.Substring(0, kv.IndexOf('='))] = kv.Substring(kv.IndexOf('=') + 1);
            process = HostRun.Start("Server.dll", env);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", int.Parse(Port))) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("the server stand-in did not start");
        }

        /// <summary>Host settings that point a run at this server, then the ones given.</summary>
        public string[] Settings(params string[] more)
        {
            var s = new List<string> { "serverPort=" + Port, "socketPort=" + SocketPort };
            s.AddRange(more);
            return s.ToArray();
        }

        public void Dispose() { try { process.Kill(true); } catch (InvalidOperationException) { } process.Dispose(); }

        static string FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port.ToString();
        }
    }
}
