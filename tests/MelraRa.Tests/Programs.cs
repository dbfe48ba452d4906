using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelraRa.Tests
{
    /// <summary>
    /// Runs the repository's programs (Start, stubs/Server, stubs/Device) as processes on 127.0.0.1.
    /// </summary>
    public static class Programs
    {
        static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        // tests/MelraRa.Tests/bin/<Configuration>/net10.0/
        static string Configuration => new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        public static string Dll(string project, string name) =>
            Path.Combine(Root, project, "bin", Configuration, "net10.0", name + ".dll");

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string dll, string args, string workDir, StringBuilder output)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            {
                WorkingDirectory = workDir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melrara-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Waits for the program's own "listening on" line: a connection probe while .NET's HttpListener starts can make
        // its Start throw ArgumentNullException (dotnet/corefx#35191).
        public static void WaitForPort(int port, Process process, StringBuilder output)
        {
            for (var i = 0; i < 300 && !process.HasExited; i++)
            {
                lock (output)
                    if (Regex.IsMatch(output.ToString(), $"listening on \\S+:{port}/"))
                        return;
                Thread.Sleep(100);
            }
            lock (output)
                throw new InvalidOperationException($"nothing listens on port {port}:\n{output}");
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
                process.Kill(true);
            process.WaitForExit();
        }
    }

    /// <summary>
    /// stubs/Server on a free port, with the app's settings that point at it.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        public readonly int Port = Programs.FreePort();

        public Backend(string args = "")
        {
            process = Programs.Start(Programs.Dll("stubs/Server", "Server"), $"{Port} {args}", Programs.NewFolder(), output);
            Programs.WaitForPort(Port, process, output);
        }

        public string Log
        {
            get { lock (output) return output.ToString(); }
        }

        public string Settings =>
            $"/serverUrl=http://127.0.0.1:{Port}/ /oldServerUrl=http://127.0.0.1:{Port}/ /server2Url=http://127.0.0.1:{Port}/ " +
            $"/bankUrl=http://127.0.0.1:{Port}/ /chatUrl=http://127.0.0.1:{Port} /wsUrl=ws://127.0.0.1:{Port}/socket.io/ " +
            $"/lookupUrl=ws://127.0.0.1:{Port}/ /smtpHost=127.0.0.1 /smtpPort={Port} /setupAddress=ws://127.0.0.1:8081/ /scanIps=127.0.0.1 /ipUrl=http://127.0.0.1:{Port}/ip /onlinecheck=http://127.0.0.1:{Port}/ip";

        public void Dispose() => Programs.Stop(process);
    }

    /// <summary>
    /// stubs/Device, the electronic abacus, on 127.0.0.1; its standard input stands in for a pupil's hands.
    /// </summary>
    public sealed class Abacus : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        public readonly int Port;

        public Abacus(string args = "", int port = 8081)
        {
            Port = port;
            process = Programs.Start(Programs.Dll("stubs/Device", "Device"), $"--port {port} {args}", Programs.NewFolder(), output);
            Programs.WaitForPort(port, process, output);
        }

        public string Log
        {
            get { lock (output) return output.ToString(); }
        }

        public void Type(string line) => process.StandardInput.WriteLine(line);

        public void Dispose() => Programs.Stop(process);
    }

    /// <summary>
    /// The app (Start) with the backend's settings; typed commands stand in for a person at the screen.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Runs the app with the commands on its standard input until it quits, and returns all that it printed.
        /// A run in the same workDir as an earlier one finds the earlier run's saves.
        /// </summary>
        public static string Run(Backend backend, string commands, string args = "", string workDir = null, int timeoutSeconds = 120)
        {
            var output = new StringBuilder();
            var process = Programs.Start(Programs.Dll("Start", "Start"), $"{backend?.Settings} {args}", workDir ?? Programs.NewFolder(), output);
            process.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
            process.StandardInput.Close();
            if (!process.WaitForExit(timeoutSeconds * 1000))
                Programs.Stop(process);
            process.WaitForExit();
            lock (output)
                return output.ToString();
        }
    }
}
