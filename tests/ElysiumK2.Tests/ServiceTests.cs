using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Elysium.K2.AutoRegister;
using Elysium.K2.AutoRegister.Remoting;
using Xunit;
using static Elysium.K2.Tests.StubServer;

namespace Elysium.K2.Tests
{
    /// <summary>
    /// The auto-register service, its debug console, its IPC events, its controller and the
    /// schedule example, run as built in bin/ with Home at the repository root.
    /// </summary>
    [Collection("stub")]
    public class ServiceTests
    {
        /// <summary>
        /// The service reads schedules, works and logs under the repository root. The register and
        /// jobstatus text files the tests read are written under Output.
        /// </summary>
        static readonly string Schedules = Path.Combine(Root, "schedule");
        static readonly string Service = Path.Combine(Root, "service");
        static readonly string LogFile = Path.Combine(Root, "log", "AutoRegisterService.log");
        static readonly string Output = Path.Combine(Work, "service");
        readonly StubServer stub;

        /// <summary>
        /// xUnit builds a new instance for each test, so this cleanup runs before every test. Only
        /// Schedules is recreated, because WriteSchedule writes into it directly.
        /// </summary>
        public ServiceTests(StubServer stub)
        {
            this.stub = stub;
            foreach (var dir in new[] { Schedules, Service, Output })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(Schedules);
            if (System.IO.File.Exists(LogFile)) System.IO.File.Delete(LogFile);
        }

        static string Log()
        {
            if (!System.IO.File.Exists(LogFile)) return "";
            // ReadWrite and Delete sharing let the log be read while the service still holds it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The condition is tested before the timeout, so success on the last poll still counts. A
        /// timeout fails the test and includes the whole service log.
        /// </summary>
        static void WaitFor(Func<bool> condition, int seconds = 40)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out; log:\n" + Log());
                Thread.Sleep(250);
            }
        }

        static string WatchDir(int id, params string[] files)
        {
            string dir = TempDir("watch" + id);
            foreach (var f in files) File(dir, f);
            return dir;
        }

        /// <summary>
        /// The schedule's fields are concatenated into the XML as given. Id decides the file name,
        /// Status 0 or 1 is written as is, and download replaces only the JobDownload options.
        /// </summary>
        static void WriteSchedule(int id, string name, string dir, string pattern, int status = 0, string download = "-U u -W p -L 1")
        {
            System.IO.File.WriteAllText(Path.Combine(Schedules, id + ".xml"),
                "<Schedule xmlns=\"Elysium.K2\"><Id>" + id + "</Id><Name>" + name + "</Name><Status>" + status + "</Status><WatchSettings>"
                + "<WatchDirectory>" + dir + "</WatchDirectory><WatchType>0</WatchType><WatchFilePatterns>" + pattern + "</WatchFilePatterns>"
                + "<WatchPriority>1</WatchPriority><WatchSchedule><ScheduleType>0</ScheduleType><Interval>60</Interval></WatchSchedule>"
                + "<OutputFile>1</OutputFile></WatchSettings><CommandSettings>"
                + "<Command><Name>JobEntry</Name><Options>-U u -W p -S 1</Options></Command>"
                + "<Command><Name>JobState</Name><Options>-U u -W p</Options></Command>"
                + "<Command><Name>JobDownload</Name><Options>" + download + "</Options></Command></CommandSettings></Schedule>");
        }

        static string Controller(params string[] args)
        {
            // Only the output lines are kept, joined with "|". The tests treat an empty string,
            // meaning no output, as success.
            return string.Join("|", Run("AutoRegisterServiceControllerCommand", args).Item2);
        }

        static ManagerEvent Events()
        {
            // Channels stay registered for the whole test process, so the client channel is
            // registered on first use only.
            if (ChannelServices.RegisteredChannels.Length == 0)
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            }
            // GetObject only builds a proxy. A call on it throws RemotingException when nothing
            // listens at that URI, which Fire catches.
            return (ManagerEvent)Activator.GetObject(typeof(ManagerEvent), "ipc://elysium.k2.autoregister/event");
        }

        /// <summary>Fires the event until the service has handled it; it listens a moment after it starts.</summary>
        static void Fire(ManagerEvent.ManagerEventType type, int scheduleId)
        {
            // Each attempt waits 500 ms and then checks the log. An event that was delivered but
            // not yet logged in that time is sent again.
            WaitFor(() =>
            {
                try { Events().Fire(type, scheduleId); } catch (RemotingException) { }
                Thread.Sleep(500);
                return Log().Contains("schedule event " + type + " for schedule " + scheduleId);
            });
        }

        static Process StartConsole()
        {
            var start = new ProcessStartInfo("mono", Path.Combine(Bin, "AutoRegisterServiceDebugConsole.exe")) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        static string[] Registers()
        {
            string result = Path.Combine(Service, "result");
            // Returns the register directory names under result, without "bad", sorted. Before the
            // service creates result it returns an empty array, so WaitFor can poll early.
            return Directory.Exists(result) ? Directory.GetDirectories(result).Select(Path.GetFileName).Where(d => d != "bad").OrderBy(d => d).ToArray() : new string[0];
        }

        int EntryRequests()
        {
            return stub.Log.Split('\n').Count(l => l.Contains("POST /job_entry"));
        }

        [Fact]
        public void ServiceRegistersTheWatchedFilesUntilTheyEndInResultOrBad()
        {
            // The two .stp files belong to schedule 1 and c.txt to schedule 2, while skip.csv
            // matches neither and must stay behind. One .stp name holds an apostrophe, spaces and
            // parentheses.
            string dir = WatchDir(1, "a.stp", "Bob's (v2) b.stp", "c.txt", "skip.csv");
            WriteSchedule(1, "models", dir, "*.stp");
            WriteSchedule(2, "refused", dir, "*.txt", download: "-U u -W p");
            Assert.Equal("", Controller("AutoRegisterService", "start", "30000"));
            try
            {
                // Waits for the log line naming schedule 2 (refused), written after schedule 1's
                // line, so both schedules are loaded before any event is sent.
                WaitFor(() => Log().Contains("スケジュール 2 (refused) を"));
                // Fire retries until the event is logged, which also shows the service is
                // listening. The event for schedule 2 can then be sent once, directly.
                Fire(ManagerEvent.ManagerEventType.ManualExecutionRequested, 1);
                Events().Fire(ManagerEvent.ManagerEventType.ManualExecutionRequested, 2);
                // Three entries are expected in result: one directory for each .stp register, plus
                // "bad".
                WaitFor(() => Directory.Exists(Path.Combine(Service, "result")) && Directory.GetDirectories(Path.Combine(Service, "result")).Length == 3);
            }
            finally
            {
                // Stopping in finally keeps the service from running on into later tests when a
                // wait fails.
                Assert.Equal("", Controller("AutoRegisterService", "stop", "30000"));
            }
            Assert.Equal(new[] { "skip.csv" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            var registers = Directory.GetDirectories(Path.Combine(Service, "result")).Where(d => Path.GetFileName(d) != "bad").ToArray();
            Assert.Equal(2, registers.Length);
            foreach (var register in registers)
            {
                string id = Path.GetFileName(register);
                Assert.True(System.IO.File.Exists(Path.Combine(register, "status.xml")));
                // Each register writes a text file named scheduleId_registerId. Its first line may
                // start with a byte-order mark, which is trimmed before comparing.
                string[] lines = System.IO.File.ReadAllLines(Path.Combine(Output, "register", "1_" + id + ".txt"));
                Assert.Equal("RegisterStatus:Success", lines[0].TrimStart('\uFEFF'));
                string job = lines[1].Split(',')[0];
                // The second line is the job id and status, for example "7,0004".
                Assert.Equal(job + ",0004", lines[1]);
                Assert.Contains("job " + job + " is 0004", System.IO.File.ReadAllText(Path.Combine(register, job, "Result.log")));
                Assert.Equal("0004", System.IO.File.ReadAllLines(Path.Combine(Output, "jobstatus", job + ".txt"))[0].TrimStart('\uFEFF'));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(register, job)).Length);
            }
            // Schedule 2's only file ends in exactly one bad directory, which keeps the model
            // under input/, and its register text reports failure.
            string bad = Assert.Single(Directory.GetDirectories(Path.Combine(Service, "result", "bad")));
            Assert.True(System.IO.File.Exists(Path.Combine(bad, "input", "c.txt")));
            Assert.Equal("RegisterStatus:Failure", System.IO.File.ReadAllLines(Path.Combine(Output, "register", "2_" + Path.GetFileName(bad) + ".txt"))[0].TrimStart('\uFEFF'));
            Assert.Contains("AutoRegisterService stopped", Log());
        }

        [Fact]
        public void DebugConsoleDispatchesEachEventType()
        {
            string dir = WatchDir(3, "d.stp");
            // Written with Status 1 first, so the first start logs schedule 3 in that state.
            WriteSchedule(3, "console", dir, "*.stp", status: 1);
            using (var console = StartConsole())
            {
                console.StandardInput.WriteLine("s");
                WaitFor(() => Log().Contains("スケジュール 3 (console) は無効です"));
                // The file is rewritten with Status 0 before "e 3", so that event makes the
                // service take schedule 3 up as Status 0.
                WriteSchedule(3, "console", dir, "*.stp", status: 0);
                console.StandardInput.WriteLine("e 3");
                WaitFor(() => Log().Contains("スケジュール 3 (console) を"));
                // Schedule 4 exists only after the service has started, so it is picked up only
                // through the "c 4" command.
                WriteSchedule(4, "late", WatchDir(4), "*.stp");
                console.StandardInput.WriteLine("c 4");
                WaitFor(() => Log().Contains("スケジュール 4 (late) を"));
                console.StandardInput.WriteLine("r 4");
                WaitFor(() => Log().Contains("スケジュール 4 (late) の"));
                console.StandardInput.WriteLine("m 3");
                // Waits for a register of d.stp to report success.
                WaitFor(() => Log().Contains(": Success, moved to"));
                WriteSchedule(3, "console", dir, "*.stp", status: 1);
                console.StandardInput.WriteLine("u 3");
                // Once Status is 1 again, "u 3" must make the service write the same line for
                // schedule 3 as at the first start, giving two such lines.
                WaitFor(() => Log().Split('\n').Count(l => l.Contains("スケジュール 3 (console) は無効です")) == 2);
                // "x" must make the console print its usage. "q" and then an empty line are sent
                // before waiting up to 30 s for it to exit.
                console.StandardInput.WriteLine("x");
                console.StandardInput.WriteLine("q");
                console.StandardInput.WriteLine();
                Assert.True(console.WaitForExit(30000));
                string output = console.StandardOutput.ReadToEnd();
                Assert.Contains("notifying Enabled event for schedule 3", output);
                Assert.Contains("notifying Deleted event for schedule 4", output);
                Assert.Contains("usage:", output);
            }
        }

        [Fact]
        public void ExampleCreatesAScheduleThatTheServiceWatchesOrPrintsWhyNot()
        {
            string dir = WatchDir(5);
            WriteSchedule(1, "taken", dir, "*.stp");
            Assert.Equal("", Controller("AutoRegisterService", "start", "30000"));
            try
            {
                WaitFor(() => Log().Contains("スケジュール 1 (taken) を"));
                // The example takes a name, a watch directory, a pattern, a number and three
                // option strings. A blank name and a missing directory give exit 1 and both
                // messages, so every check is reported, not just the first.
                var (rc, lines) = Run("ScheduleExample", " ", "/none", "*.stp", "1", "", "", "");
                Assert.Equal(1, rc);
                Assert.Equal(new[] { "スケジュール名を指定してください", "監視ディレクトリ /none が存在しません" }, lines);
                (rc, lines) = Run("ScheduleExample", "taken", dir, "a*.stp", "1", "", "", "");
                Assert.Equal(new[] { "スケジュール名 taken はスケジュール 1 と重複しています", "監視ファイル名パターン a*.stp はスケジュール 1 と重複しています" }, lines);
                Assert.Single(Directory.GetFiles(Schedules));
                (rc, lines) = Run("ScheduleExample", "other", dir, "*.csv", "5", "-U u -W p -S 2", "-U u -W p", "-U u -W p");
                Assert.Equal(0, rc);
                Assert.Equal(new[] { "created schedule 2", "notified the service" }, lines);
                Assert.Contains("<Options>-U u -W p -S 2</Options>", System.IO.File.ReadAllText(Path.Combine(Schedules, "2.xml")));
                WaitFor(() => Log().Contains("schedule event Created for schedule 2") && Log().Contains("スケジュール 2 (other) を"));
                // restart takes two timeouts, and the log must then hold two start lines.
                Assert.Equal("", Controller("AutoRegisterService", "restart", "30000", "30000"));
                WaitFor(() => Log().Split('\n').Count(l => l.Contains("AutoRegisterService starts in")) == 2);
            }
            finally
            {
                Assert.Equal("", Controller("AutoRegisterService", "stop", "30000"));
            }
            // With the service stopped, start without its timeout must print the wrong-argument
            // message; the controller's lines arrive joined with "|".
            Assert.StartsWith("Failed to Execute AutoRegisterElevatedServiceController|Wrong Number of Argument: 2", Controller("AutoRegisterService", "start"));
            // A misspelled command gives exit 1, with the message on the second output line.
            var (code, output) = Run("AutoRegisterServiceControllerCommand", "AutoRegisterService", "strat", "30000");
            Assert.Equal(1, code);
            Assert.Equal("Unknown Command: strat", output[1]);
        }

        [Fact]
        public void StopWhileABatchRunsEndsAndTheRegistersGoOnAtTheNextStart()
        {
            WriteSchedule(6, "stopping", WatchDir(6, "e.stp", "f.stp"), "*.stp");
            // Taken before the start so that only this test's job_entry requests are counted.
            int entries = EntryRequests();
            Assert.Equal("", Controller("AutoRegisterService", "start", "30000"));
            try
            {
                Fire(ManagerEvent.ManagerEventType.ManualExecutionRequested, 6);
                // the JobEntry ends during the stop, and its register goes no further
                WaitFor(() => Log().Contains("JobEntry.exe -U u -W p -S 1 -F"));
                Assert.Equal("", Controller("AutoRegisterService", "stop", "30000"));
                Assert.Contains("AutoRegisterService stopped", Log());
                // After the restart the batch carries on until both files have registers in
                // result.
                Assert.Equal("", Controller("AutoRegisterService", "start", "30000"));
                WaitFor(() => Registers().Length == 2);
            }
            finally
            {
                Assert.Equal("", Controller("AutoRegisterService", "stop", "30000"));
            }
            // Exactly two new job_entry requests, one per file: the register stopped mid-batch
            // does not send JobEntry again after the restart.
            Assert.Equal(entries + 2, EntryRequests());
        }

        [Fact]
        public void RestartedRegistersResumeAtTheStepThatCouldNotReachTheServer()
        {
            // Status 1 keeps the schedule itself from adding registers, so result can only receive
            // the two prepared work directories.
            WriteSchedule(1, "resume", WatchDir(7), "*.stp", status: 1);
            // job 1 of the stand-in has succeeded; the last JobState of 50 and JobDownload of 51 ended 3005
            foreach (var register in new[] { Tuple.Create(50, "<JobStateResultCode>3005</JobStateResultCode><Status>9999</Status>"),
                Tuple.Create(51, "<JobStateResultCode>0000</JobStateResultCode><Status>0004</Status><JobDownloadResultCode>3005</JobDownloadResultCode>") })
            {
                // Each prepared register gets an input model, a copy of schedule 1 and a
                // status.xml with JobEntryResultCode 0000 and ShouldRetry true.
                string dir = Path.Combine(Service, "work", register.Item1.ToString());
                File(Directory.CreateDirectory(Path.Combine(dir, "input")).FullName, "g.stp");
                System.IO.File.Copy(Path.Combine(Schedules, "1.xml"), Path.Combine(dir, "schedule.xml"));
                File(dir, "status.xml", "<AutoRegisterStatus xmlns=\"Elysium.K2\"><RegisterId>" + register.Item1 + "</RegisterId><ModelFileName>g.stp</ModelFileName>"
                    + "<JobEntryResultCode>0000</JobEntryResultCode><ShouldRetry>true</ShouldRetry><Jobs><Job><Id>1</Id><UniqueAlias>job-1</UniqueAlias>"
                    + register.Item2 + "</Job></Jobs></AutoRegisterStatus>");
            }
            int entries = EntryRequests();
            Assert.Equal("", Controller("AutoRegisterService", "start", "30000"));
            try
            {
                // SequenceEqual on the sorted names means exactly these two registers end in
                // result and no others.
                WaitFor(() => Registers().SequenceEqual(new[] { "50", "51" }));
            }
            finally
            {
                Assert.Equal("", Controller("AutoRegisterService", "stop", "30000"));
            }
            // No new job_entry request: both registers go on from JobState or JobDownload, using
            // the job they already have.
            Assert.Equal(entries, EntryRequests());
            foreach (var id in new[] { "50", "51" })
            {
                Assert.Equal("RegisterStatus:Success", System.IO.File.ReadAllLines(Path.Combine(Output, "register", "1_" + id + ".txt"))[0].TrimStart('\uFEFF'));
            }
        }

        [Fact]
        public void EventsStillReachTheServiceLongAfterItStarts()
        {
            Assert.Equal("", Controller("AutoRegisterService", "start", "30000"));
            try
            {
                // Schedule 9 has no file. The test only needs each event to be logged, once right
                // after the start and again after 21 s.
                Fire(ManagerEvent.ManagerEventType.Updated, 9);
                Thread.Sleep(21000);
                Fire(ManagerEvent.ManagerEventType.Enabled, 9);
            }
            finally
            {
                Assert.Equal("", Controller("AutoRegisterService", "stop", "30000"));
            }
        }

        [Fact]
        public void DebugConsoleStopEndsTheListeningAndAStartListensAgain()
        {
            using (var console = StartConsole())
            {
                console.StandardInput.WriteLine("s");
                // Fire succeeds only once the started service listens. "o" then stops it, and a
                // direct Fire must fail because nothing listens.
                Fire(ManagerEvent.ManagerEventType.Updated, 9);
                console.StandardInput.WriteLine("o");
                WaitFor(() => Log().Contains("AutoRegisterService stopped"));
                Assert.Throws<RemotingException>(() => Events().Fire(ManagerEvent.ManagerEventType.Created, 9));
                // After the second "s" the service must accept events again without logging
                // "cannot listen". The Created event sent while it was stopped must never be
                // logged.
                console.StandardInput.WriteLine("s");
                Fire(ManagerEvent.ManagerEventType.Enabled, 9);
                Assert.DoesNotContain("cannot listen", Log());
                Assert.DoesNotContain("schedule event Created", Log());
                console.StandardInput.WriteLine("q");
                console.StandardInput.WriteLine();
                Assert.True(console.WaitForExit(30000));
            }
        }
    }

    public class ScheduleTests
    {
        /// <summary>
        /// Only Id, Name, a /tmp watch directory, the patterns and an empty WatchSchedule are set.
        /// </summary>
        static Schedule Watching(int id, params string[] patterns)
        {
            return new Schedule { Id = id, Name = "s" + id, WatchSettings = new WatchSettings { WatchDirectory = "/tmp", WatchFilePatterns = patterns, WatchSchedule = new WatchSchedule() } };
        }

        [Fact]
        public void PatternsMatchWholeNamesAndEveryWildcardAndOverlapsAreFoundBothWays()
        {
            var regexes = Watching(1, "a.stp", "p*_*.stp").WatchFilePatternsAsRegex();
            // Patterns match whole names: "xa.stp" and "a.stp.bak" fail, "p*_*.stp" needs the
            // underscore, so "p1_2.stp" matches and "p1.stp" does not.
            Assert.Equal(new[] { "a.stp", "p1_2.stp" }, new[] { "a.stp", "xa.stp", "a.stp.bak", "p1_2.stp", "p1.stp" }.Where(n => regexes.Any(r => r.IsMatch(n))));
            Schedule exact = Watching(1, "a.stp"), wide = Watching(2, "*.stp", "*.txt");
            // a.stp lies inside *.stp, so exactly one overlap message comes back, even though
            // exact is also in the list it is checked against.
            Assert.Equal(new[] { "監視ファイル重複" }, exact.Validate(new[] { exact, wide }));
            // Whole-name matching means a.stp and xa.stp never accept the same name, so no message
            // is returned.
            Assert.Empty(exact.Validate(new[] { exact, Watching(3, "xa.stp") }));
        }
    }
}
