/*
 * Test helpers: runs the built Evrania.Graymail apphost as a user would, each test in a fresh HOME,
 * and starts the Exchange stand-in on a free loopback port, keeping the lines it prints.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Evrania.Tests
{
    public record Result(int Code, string Output);

    public static class Paths
    {
        public static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        public static readonly string Program = Built("Evrania.Graymail", "Evrania.Graymail");
        public static readonly string Server = Built("stubs/ExchangeServer", "ExchangeServer");

        static string Built(string project, string name) => Path.Combine(Root, project, "bin", Configuration, "net10.0", name);

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Evrania.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>A fresh HOME with .config and .local/share, where the program keeps its state.</summary>
    public class Home
    {
        public string Dir { get; } = Directory.CreateTempSubdirectory("evrania-home-").FullName;

        public Home()
        {
            Directory.CreateDirectory(Path.Combine(Dir, ".config"));
            Directory.CreateDirectory(Path.Combine(Dir, ".local", "share"));
        }

        public string File(string name) => Path.Combine(Dir, name);

        public Result Run(params string[] args)
        {
            var start = new ProcessStartInfo(Paths.Program) { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            foreach (var arg in args) start.ArgumentList.Add(arg);
            start.Environment["HOME"] = Dir;
            start.Environment["TERM"] = "xterm";
            start.Environment.Remove("XDG_DATA_HOME");
            start.Environment.Remove("XDG_CONFIG_HOME");
            using var process = Process.Start(start);
            process.StandardInput.Close();
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "the program did not end");
            return new Result(process.ExitCode, output + error.Result);
        }
    }

    /// <summary>The Exchange stand-in as a process; Lines holds what it printed.</summary>
    public class StandIn : IDisposable
    {
        readonly Process process;
        readonly List<string> lines = new();

        public int Port { get; }

        public StandIn() : this(FreePort()) { }

        internal StandIn(int port, string data = null)
        {
            Port = port;
            var start = new ProcessStartInfo(Paths.Server) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add("--port");
            start.ArgumentList.Add(port.ToString());
            if (data != null)
            {
                start.ArgumentList.Add("--data");
                start.ArgumentList.Add(data);
            }
            process = Process.Start(start);
            var ready = new TaskCompletionSource();
            process.OutputDataReceived += (_, e) =>
            {
                if (e.Data == null) return;
                lock (lines) lines.Add(e.Data);
                if (e.Data.Contains("listening")) ready.TrySetResult();
            };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Assert.True(ready.Task.Wait(30000), "the stand-in did not start");
        }

        public string Host => "localhost:" + Port;

        public int Mark { get { lock (lines) return lines.Count; } }

        /// <summary>What the stand-in printed since the mark.</summary>
        public string Since(int mark)
        {
            Thread.Sleep(200);
            lock (lines) return string.Join("\n", lines.Skip(mark));
        }

        /// <summary>Runs Connect for the account in the home and checks that it worked.</summary>
        public void Connect(Home home, string user, string pass)
        {
            var result = home.Run("Connect", "-u", user, "-p", pass, "-ews", Host);
            Assert.Contains("Authenticated User Context:", result.Output);
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }

    /// <summary>The job tests share one stand-in and so run one at a time.</summary>
    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn> { }
}
