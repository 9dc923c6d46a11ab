using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Elysium.K2.Tests
{
    /// <summary>
    /// Runs the built programs of bin/ against the job-server stand-in, started once for all tests.
    /// </summary>
    public class StubServer : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string Bin = Path.Combine(Root, "bin");
        /// <summary>
        /// Fixed absolute root that TempDir and the service tests' output directory sit under.
        /// </summary>
        public static readonly string Work = "/tmp/elysium-k2";
        private readonly Process process;
        /// <summary>
        /// Appended on the output-reader thread and read from test threads, so every access takes a
        /// lock on it.
        /// </summary>
        private readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

        public StubServer()
        {
            process = Process.Start(new ProcessStartInfo("python3", Path.Combine(Root, "stubs", "transserver", "server.py"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // Polls at most 50 times at 100 ms. If the ready text never appears, the constructor
            // still returns after about 5 s without failing.
            for (int i = 0; i < 50 && !Log.Contains("stand-in on"); i++) Thread.Sleep(100);
        }

        public string Log { get { lock (log) return log.ToString(); } }

        /// <summary>The stand-in's log line of the last request to api.</summary>
        public string LastRequest(string api)
        {
            // Enumerable.Last throws InvalidOperationException when no line has been logged for
            // that api yet.
            return Log.Split('\n').Last(l => l.Contains("POST /" + api));
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.File.Exists(Path.Combine(dir.FullName, "ElysiumK2.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Runs bin/name.exe and returns its exit code and output lines.</summary>
        public static (int, string[]) Run(string name, params string[] args)
        {
            // Each argument is wrapped in double quotes so that spaces survive; for example, args
            // "a b" and "" become "a b" "", keeping the empty argument in its place.
            var start = new ProcessStartInfo("mono", Path.Combine(Bin, name + ".exe") + " " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all lets mono map Windows-style paths and letter case onto the Linux file
            // system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(start))
            {
                // Reading all of stdout before WaitForExit stops the child from blocking on a full
                // pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>Exit code and output lines of bin/name.exe as "code|line|line".</summary>
        public static string Result(string name, params string[] args)
        {
            var (rc, lines) = Run(name, args);
            // For example, exit 0 with lines "a" and "b" gives "0|a|b", and exit 1 with no output
            // gives "1|".
            return rc + "|" + string.Join("|", lines);
        }

        public static string TempDir(string name)
        {
            string dir = Path.Combine(Work, "test", name);
            // Any earlier contents are removed, so each caller starts with an empty directory.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string File(string dir, string name, string text = "data")
        {
            string path = Path.Combine(dir, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; that case
            // is ignored.
            try { process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// Every class marked [Collection("stub")] shares one StubServer, and xUnit runs the tests of
    /// one collection one after another.
    /// </summary>
    [CollectionDefinition("stub")]
    public class StubCollection : ICollectionFixture<StubServer> { }
}
