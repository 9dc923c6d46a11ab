/*
 * Runs the batch programs end to end against the shared stub job server, checking their printed
 * result lines, the files they write and the requests the stub received. The remaining classes
 * test option parsing, tokenizing and relative paths without a server. Run yields an exit code and
 * the output lines; a first line of code,count has its count left empty on failure.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Elysium.K2.TransServer;
using Elysium.K2.Util;
using Xunit;
using static Elysium.K2.Tests.StubServer;

namespace Elysium.K2.Tests
{
    /// <summary>
    /// xUnit hands the one StubServer of the "stub" collection to each test through the
    /// constructor, so these tests share its state.
    /// </summary>
    [Collection("stub")]
    public class BatchTests
    {
        private readonly StubServer stub;

        public BatchTests(StubServer stub)
        {
            this.stub = stub;
        }

        /// <summary>
        /// Enters one file under scenario 1 and returns the new job's id, the first tab-separated
        /// field of the second line.
        /// </summary>
        static string Enter(string path)
        {
            var (rc, lines) = Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", path);
            Assert.Equal(0, rc);
            Assert.Equal("0000,1", lines[0]);
            return lines[1].Split('\t')[0];
        }

        [Fact]
        public void JobStateListsAllJobsOrOne()
        {
            var (rc, lines) = Run("JobState", "-U", "u", "-W", "p");
            Assert.Equal(0, rc);
            // The count after the code must equal the number of job lines that follow, whatever
            // jobs other tests have already entered.
            Assert.Equal("0000," + (lines.Length - 1), lines[0]);
            Assert.Contains("1\t", lines[1]);
            Assert.EndsWith("\tseed.stp\t0004", lines[1]);
            // Filtering with -J 1 must give exactly the row the full listing showed; an id with no
            // job gives a code and an empty count.
            Assert.Equal(new[] { "0000,1", lines[1] }, Run("JobState", "-U", "u", "-W", "p", "-J", "1").Item2);
            Assert.Equal(new[] { "0011," }, Run("JobState", "-U", "u", "-W", "p", "-J", "999").Item2);
        }

        [Fact]
        public void JobStopStopsAWaitingJobOnce()
        {
            string id = Enter(File(TempDir("stop"), "s.stp"));
            // A waiting job is stopped once and its state then ends in 0006; stopping it again
            // answers 0014 with an empty count.
            Assert.Equal("0|0000", Result("JobStop", "-U", "u", "-W", "p", "-J", id));
            Assert.EndsWith("\ts.stp\t0006", Run("JobState", "-U", "u", "-W", "p", "-J", id).Item2[1]);
            Assert.Equal("0|0014,", Result("JobStop", "-U", "u", "-W", "p", "-J", id));
        }

        [Fact]
        public void FailuresPrintTheirCode()
        {
            // Each of these ends with exit 1 and a code: a wrong password, JobStop without -J, a
            // non-numeric -J, and an option -Q that JobState refuses.
            Assert.Equal("1|4007,", Result("JobState", "-U", "u", "-W", "wrong"));
            Assert.Equal("1|0001,", Result("JobStop", "-U", "u", "-W", "p"));
            Assert.Equal("1|0001,", Result("JobStop", "-U", "u", "-W", "p", "-J", "x"));
            Assert.Equal("1|0001,", Result("JobState", "-Q", "1"));
            // With a client aimed at port 1 on the loopback address, Login must throw; resultCode
            // is read by reflection rather than by naming the exception type.
            var e = Assert.ThrowsAny<System.Exception>(() => new TransClient("http://127.0.0.1:1/", 1000).Login("u", "p"));
            Assert.Equal("3005", e.GetType().GetProperty("resultCode").GetValue(e));
        }

        [Fact]
        public void ResultGoesToTheResultFileWithPlaceholders()
        {
            string dir = TempDir("out");
            string path = File(dir, "p.stp");
            // With -O, the result lines go to EntryLog.out in that folder and nothing is printed;
            // in the -P template [ResultCode] and [Jobs[0][id]] are filled, while [Nope] stays as
            // written.
            var (rc, lines) = Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", path, "-O", dir, "-P", "rc=[ResultCode] id=[Jobs[0][id]] [Nope]");
            Assert.Equal(0, rc);
            Assert.Empty(lines);
            string[] written = System.IO.File.ReadAllLines(Path.Combine(dir, "EntryLog.out"));
            Assert.Equal("0000,1", written[0]);
            Assert.Equal("rc=0000 id=" + written[1].Split('\t')[0] + " [Nope]", written[2]);
        }

        [Fact]
        public void JobEntryEntersOneJobPerFileAndChecksItsRequest()
        {
            string dir = TempDir("entry");
            string a = File(dir, "a.stp"), b = File(dir, "b.stp"), csv = File(dir, "c.csv");
            // Two -F options give two jobs and the count 2; each following line is a job id, a tab
            // and a job name.
            var (rc, lines) = Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", a, "-F", b);
            Assert.Equal(0, rc);
            Assert.Equal("0000,2", lines[0]);
            Assert.Matches(@"^\d+\tjob-\d+$", lines[1]);
            // Refused in turn: a .csv input, a relative path without -I, no -S or -F, scenario 99,
            // a four-part key, and an ftp_out value lacking the 1: prefix seen later.
            Assert.Equal("0002,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", csv).Item2[0]);
            Assert.Equal("0001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", "a.stp").Item2[0]);
            Assert.Equal("3002,", Run("JobEntry", "-U", "u", "-W", "p").Item2[0]);
            Assert.Equal("0008,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "99", "-F", a).Item2[0]);
            Assert.Equal("0001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", a, "-p", "a.b.c.d", "x", "text").Item2[0]);
            Assert.Equal("0001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", a, "-p", "c.o", "nodir", "ftp_out").Item2[0]);
        }

        [Fact]
        public void JobEntryZipEntriesAreCheckedToo()
        {
            string dir = TempDir("zip");
            string good = Path.Combine(dir, "good.zip"), bad = Path.Combine(dir, "bad.zip");
            // One zip holds a .stp entry in a folder, the other only a .txt entry; the second is
            // refused with the same code as a .csv.
            using (var z = System.IO.Compression.ZipFile.Open(good, System.IO.Compression.ZipArchiveMode.Create)) z.CreateEntry("in/x.stp");
            using (var z = System.IO.Compression.ZipFile.Open(bad, System.IO.Compression.ZipArchiveMode.Create)) z.CreateEntry("x.txt");
            Assert.Equal("0000,1", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", good).Item2[0]);
            Assert.Equal("0002,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-F", bad).Item2[0]);
        }

        [Fact]
        public void JobEntryResolvesRelativeFilesUnderKeepdir()
        {
            // With -I, a relative -F is looked for under Work/keep/<I>; a folder that does not
            // exist and an absolute -F beside -I both end in a refusal.
            Directory.CreateDirectory(Path.Combine(Work, "keep", "sub"));
            File(Path.Combine(Work, "keep", "sub"), "k.stp");
            Assert.Equal("0000,1", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-I", "sub", "-F", "k.stp").Item2[0]);
            Assert.Equal("0001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-I", "none", "-F", "k.stp").Item2[0]);
            Assert.Equal("0001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-I", "sub", "-F", "/abs/k.stp").Item2[0]);
        }

        [Fact]
        public void JobEntryAssyCarriesTheSiblingsAndFileSetsMakeOneJobPerRow()
        {
            string dir = TempDir("assy");
            string top = File(dir, "top.stp");
            File(dir, "part1.stp");
            File(dir, "note.txt");
            // -T 1 with the top: prefix enters an assembly: the job_entry request marks top.stp
            // with top_assy 1 and carries the sibling .stp file but not note.txt.
            var lines = Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-T", "1", "-F", "top:" + top).Item2;
            Assert.Equal("0000,1", lines[0]);
            string entry = stub.LastRequest("job_entry");
            Assert.Contains("top.stp\",\"top_assy\":1", entry);
            Assert.Contains("part1.stp", entry);
            Assert.DoesNotContain("note.txt", entry);

            string c1 = File(dir, "c1.csv"), c2 = File(dir, "c2.csv");
            // Four -f options filling cmp.left and cmp.right twice make two jobs, one per
            // left/right pair.
            lines = Run("JobEntry", "-U", "u", "-W", "p", "-S", "2", "-f", "cmp.left", top, "-f", "cmp.right", c1,
                "-f", "cmp.left", Path.Combine(dir, "part1.stp"), "-f", "cmp.right", c2).Item2;
            Assert.Equal("0000,2", lines[0]);
            // An upper-case .STP extension is accepted; an unknown slot cmp.none is refused, and a
            // .csv in the left slot gives 4207.
            Assert.Equal("0000,1", Run("JobEntry", "-U", "u", "-W", "p", "-S", "2", "-f", "cmp.left", File(dir, "UP.STP"), "-f", "cmp.right", c1).Item2[0]);
            Assert.Equal("0001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "2", "-f", "cmp.none", top).Item2[0]);
            Assert.Equal("4207,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "2", "-f", "cmp.left", c1).Item2[0]);
        }

        [Fact]
        public void JobEntryMergesTheRequestFileWithTheParameters()
        {
            string dir = TempDir("xml");
            string a = File(dir, "a.stp");
            string xml = File(dir, "req.xml", "<job_entry_request xmlns=\"Elysium.K2\"><components><component><name>conv</name><parameters>"
                + "<parameter><key_name>mode</key_name><value>fast</value></parameter><parameter><key_name>tol</key_name><value>1</value></parameter>"
                + "<parameter><key_name>step</key_name><value>1</value></parameter><parameter><key_name>axes</key_name><multiple_values><value>x</value><value>y</value></multiple_values></parameter>"
                + "</parameters></component></components></job_entry_request>");
            // The -p options merge into the XML's conv component: one -p replaces an XML value,
            // two for one key give multiple_values with value null, an XML list meets a single -p
            // and becomes a single value, 1:dir splits into server id and folder, and a three-part
            // key makes a sub-component.
            var lines = Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-X", xml, "-F", a, "-p", "conv.mode", "slow", "text",
                "-p", "conv.step", "2", "number", "-p", "conv.step", "3", "number", "-p", "conv.axes", "z", "text",
                "-p", "conv.lay", "A", "text", "-p", "conv.lay", "B", "text", "-p", "conv.out", "1:dir", "ftp_out",
                "-p", "conv.pw", "s", "password", "-p", "conv.sub.depth", "3", "number").Item2;
            Assert.Equal("0000,1", lines[0]);
            string entry = stub.LastRequest("job_entry");
            Assert.Contains("{\"key_name\":\"mode\",\"value\":\"slow\"", entry);
            Assert.Contains("{\"key_name\":\"tol\",\"value\":\"1\"", entry);
            Assert.Contains("\"multiple_values\":[\"A\",\"B\"]", entry);
            Assert.Contains("{\"key_name\":\"step\",\"value\":null,\"directory_path\":null,\"multiple_values\":[\"2\",\"3\"]", entry);
            Assert.Contains("{\"key_name\":\"axes\",\"value\":\"z\",\"directory_path\":null,\"multiple_values\":null", entry);
            Assert.Contains("\"file_server_id\":1,\"directory_path\":\"dir\"", entry);
            Assert.Contains("\"value_type\":\"password\",\"value\":\"s\"", entry);
            Assert.Contains("\"sub_components\":[{\"name\":\"sub\",\"parameters\":[{\"key_name\":\"depth\",\"value\":\"3\"", entry);
            // A non-numeric scenario_id and a root element outside the Elysium.K2 namespace are
            // both refused.
            Assert.Equal("3001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-X", File(dir, "bad.xml", "<job_entry_request xmlns=\"Elysium.K2\"><scenario_id>x</scenario_id></job_entry_request>")).Item2[0]);
            Assert.Equal("3001,", Run("JobEntry", "-U", "u", "-W", "p", "-S", "1", "-X", File(dir, "other.xml", "<job_entry_request/>")).Item2[0]);
        }

        [Fact]
        public void JobLotRegisterConvertsPropertiesAndMergesPermissions()
        {
            // Ticks make the lot name new on each run, since a repeated name is refused below with
            // 4109.
            string name = "lot" + System.DateTime.Now.Ticks;
            // -a takes key, value and type; -g takes kind (u user, g group id, sg group internal
            // name), the name or id, and a permission code.
            var (rc, lines) = Run("JobLotRegister", "-U", "u", "-W", "p", "-T", "1", "-N", name, "-a", "due", "2025-01-05", "date",
                "-a", "at", "2025-01-05T10:20:30Z", "datetime", "-a", "memo", "hi", "*", "-g", "u", "alice", "2", "-g", "g", "7", "2", "-g", "sg", "ops", "3");
            Assert.Equal(0, rc);
            Assert.Matches(@"^0000,\d+$", lines[0]);
            string sent = stub.LastRequest("job_lot_register");
            // A date gains a midnight time, a datetime ending in Z is written without zone as
            // 2025-01-05 10:20:30, and type * leaves value_type out.
            Assert.Contains("\"value_type\":\"date\",\"value\":\"2025-01-05 00:00:00\"", sent);
            Assert.Contains("\"value_type\":\"datetime\",\"value\":\"2025-01-05 10:20:30\"", sent);
            Assert.Contains("{\"key_name\":\"memo\",\"value\":\"hi\"}", sent);
            // The user and the group with the same code 2 merge into one permission, while code 3
            // stays separate with null lists for the kinds it lacks.
            Assert.Contains("{\"permission_code\":2,\"login_name\":[\"alice\"],\"group_id\":[7]", sent);
            Assert.Contains("{\"permission_code\":3,\"login_name\":null,\"group_id\":null,\"group_internal_name\":[\"ops\"]}", sent);
            Assert.Equal(new[] { "4109,", "4109 [JobLot[id]]" }, Run("JobLotRegister", "-U", "u", "-W", "p", "-T", "1", "-N", name, "-P", "[ResultCode] [JobLot[id]]").Item2);
            // Template 9, an impossible month, an unknown type color and a missing -T are each
            // refused with their own codes.
            Assert.Equal("4018,", Run("JobLotRegister", "-U", "u", "-W", "p", "-T", "9", "-N", name + "x").Item2[0]);
            Assert.Equal("0001,", Run("JobLotRegister", "-U", "u", "-W", "p", "-T", "1", "-N", name + "y", "-a", "due", "2025-13-05", "date").Item2[0]);
            Assert.Equal("0001,", Run("JobLotRegister", "-U", "u", "-W", "p", "-T", "1", "-N", name + "y", "-a", "due", "x", "color").Item2[0]);
            Assert.Equal("3002,", Run("JobLotRegister", "-U", "u", "-W", "p", "-N", name + "z").Item2[0]);
        }

        [Fact]
        public void JobLotRegisterCompletesTheRequestFile()
        {
            string dir = TempDir("lot");
            string xml = File(dir, "lot.xml", "<job_lot_register_request xmlns=\"Elysium.K2\"><job_lot_template><id>1</id></job_lot_template><job_lot><name>n</name></job_lot>"
                + "<job_lot_permissions><permission><permission_code>2</permission_code><login_name>bob</login_name></permission></job_lot_permissions></job_lot_register_request>");
            string name = "xlot" + System.DateTime.Now.Ticks;
            Assert.Matches(@"^0000,\d+$", Run("JobLotRegister", "-U", "u", "-W", "p", "-X", xml, "-N", name, "-g", "u", "alice", "2", "-a", "doc", File(dir, "d.csv"), "file").Item2[0]);
            string sent = stub.LastRequest("job_lot_register");
            // -g alice with code 2 is appended to the XML's permission with the same code, after
            // bob.
            Assert.Contains("\"login_name\":[\"bob\",\"alice\"]", sent);
            // A file-typed value becomes a path under the run folder, which BatchEnv names Name_,
            // a yyyyMMddHHmmssfff timestamp, _ and the process id, hence [0-9_]+.
            Assert.Matches("\"value_type\":\"file\",\"value\":\"JobLotRegister_[0-9_]+/0/d.csv\"", sent);
            Assert.Equal("3001,", Run("JobLotRegister", "-U", "u", "-W", "p", "-X", File(dir, "bad.xml", "<job_lot_register_request xmlns=\"Elysium.K2\"><job_lot_template><id>one</id></job_lot_template></job_lot_register_request>")).Item2[0]);
        }

        [Fact]
        public void JobDownloadCopiesZipsOrFetchesTheResults()
        {
            string dir = TempDir("download");
            // A plain download copies the result file into -D; -B 0 -L 1 fetches only the log; -Z
            // 1 -C 1 packs two files into one zip named by date and time.
            Assert.Equal("0|0000", Result("JobDownload", "-U", "u", "-W", "p", "-J", "1", "-D", dir + "/copy"));
            Assert.Equal(new[] { "seed_result.txt" }, Directory.GetFiles(dir + "/copy").Select(Path.GetFileName));
            Run("JobDownload", "-U", "u", "-W", "p", "-J", "1", "-D", dir + "/log", "-B", "0", "-L", "1");
            Assert.Equal(new[] { "seed.log" }, Directory.GetFiles(dir + "/log").Select(Path.GetFileName));
            Run("JobDownload", "-U", "u", "-W", "p", "-J", "1", "-D", dir + "/zip", "-Z", "1", "-C", "1");
            string zip = Assert.Single(Directory.GetFiles(dir + "/zip"));
            Assert.Matches(@"^\d{8}_\d{6}\.zip$", Path.GetFileName(zip));
            Assert.Equal(2, System.IO.Compression.ZipFile.OpenRead(zip).Entries.Count);
            // -G 1 takes JobDownloadDirect's route, and -F saves the body as r.txt.
            Assert.Equal("0|0000", Result("JobDownload", "-U", "u", "-W", "p", "-J", "1", "-G", "1", "-D", dir + "/direct", "-F", "r.txt"));
            Assert.Equal("job 1: no input\n", System.IO.File.ReadAllText(dir + "/direct/r.txt"));
            // Selecting nothing with -B 0 -L 0 -C 0 is refused, as is the unknown job 999.
            Assert.Equal("1|0001,", Result("JobDownload", "-U", "u", "-W", "p", "-J", "1", "-B", "0", "-L", "0", "-C", "0"));
            Assert.Equal("1|0011,", Result("JobDownload", "-U", "u", "-W", "p", "-J", "999"));
            // Run folders are named JobDownload_ plus the run name, and none may remain under
            // Work/downdir once these runs end.
            Assert.Empty(Directory.GetDirectories(Path.Combine(Work, "downdir"), "JobDownload_*"));
        }

        [Fact]
        public void JobDownloadOfAZippedResultKeepsOrUnpacksIt()
        {
            string dir = TempDir("unzip");
            var lines = Run("JobEntry", "-U", "u", "-W", "p", "-S", "2", "-f", "cmp.left", File(dir, "l.stp"), "-f", "cmp.right", File(dir, "r.csv")).Item2;
            string id = lines[1].Split('\t')[0];
            // Asked right after entry, the comparison job gives 0013; after 5.5 s the same
            // download saves the result.
            Assert.Equal("0013,", Run("JobDownload", "-U", "u", "-W", "p", "-J", id).Item2[0]);
            Thread.Sleep(5500);
            Run("JobDownload", "-U", "u", "-W", "p", "-J", id, "-D", dir + "/kept");
            // Without further options the zipped result is kept whole as job_<id>.zip with one
            // result per input; -E 1 unpacks it and -L 1 adds the log l.log.
            Assert.Equal(new[] { "job_" + id + ".zip" }, Directory.GetFiles(dir + "/kept").Select(Path.GetFileName));
            using (var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(dir, "kept", "job_" + id + ".zip")))
                Assert.Equal(new[] { "l_result.txt", "r_result.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            Run("JobDownload", "-U", "u", "-W", "p", "-J", id, "-D", dir + "/unpacked", "-E", "1", "-L", "1");
            Assert.Equal(new[] { "l.log", "l_result.txt", "r_result.txt" }, Directory.GetFiles(dir + "/unpacked").Select(Path.GetFileName).OrderBy(n => n));
        }
    }

    /// <summary>
    /// Its definitions make -J required, give -B the default "1", and make -p (three values) and -F
    /// (one value) repeatable.
    /// </summary>
    public class OptionTests
    {
        static readonly CommandArgDefinition[] DEFS = {
            new CommandArgDefinition("-J", true),
            new CommandArgDefinition("-B", "1"),
            new CommandArgDefinition("-p", false, 3, null, true),
            new CommandArgDefinition("-F", false, 1, null, true),
        };

        static CommandArgManager Parse(params string[] tokens)
        {
            var m = new CommandArgManager(tokens, DEFS);
            m.Prepare();
            return m;
        }

        [Fact]
        public void OptionsAreReadByTheirDefinitions()
        {
            var m = Parse("-J", "5", "-p", "a.b", "v", "text", "-F", "x", "-p", "c.d", "w", "number", "-F", "y");
            // -B is not given, so GetFlg reads the default "1" while Given stays false; -X has no
            // definition, so the indexer returns null.
            Assert.Equal(5, m.GetInt("-J"));
            Assert.True(m.GetFlg("-B", "1", "0"));
            Assert.False(m.Given("-B"));
            Assert.Null(m["-X"]);
            Assert.Equal(new[] { "x", "y" }, m.GetOptions("-F"));
            Assert.Equal(new[] { new[] { "a.b", "v", "text" }, new[] { "c.d", "w", "number" } }, m.GetMultivalueOptions("-p"));
            Assert.Empty(Parse("-J", "1").GetOptions("-F"));
            Assert.Equal(0, Parse("-J", "1", "-B", "0").GetFlgValue("-B", "1", "0"));
        }

        [Fact]
        public void BadOptionsAreRefused()
        {
            // With no tokens, the required -J is missing; -X is unknown; -J given twice is not
            // repeatable.
            Assert.Throws<System.ArgumentException>(() => Parse());
            Assert.Throws<System.ArgumentException>(() => Parse("-J", "1", "-X", "2"));
            Assert.Throws<System.ArgumentException>(() => Parse("-J", "1", "-J", "2"));
            // -p at index 2 needs 3 values, but 2 + 3 reaches the token count 5, so Prepare
            // throws.
            Assert.Throws<System.ArgumentException>(() => Parse("-J", "1", "-p", "a.b", "v"));
            // "2" is neither the on nor the off value, and "x" makes int.Parse throw
            // FormatException.
            Assert.Throws<System.ArgumentException>(() => Parse("-J", "1", "-B", "2").GetFlg("-B", "1", "0"));
            Assert.Throws<System.FormatException>(() => Parse("-J", "x").GetInt("-J"));
        }

        [Fact]
        public void TokenizerKeepsQuotedBlanks()
        {
            Assert.Equal(new[] { "-U", "u", "-M", "a b", "" }, CommandArgTokenizer.Tokenize(" -U u  -M \"a b\" \"\""));
        }
    }

    public class FileUtilTests
    {
        [Fact]
        public void RelativePathsAcceptABaseEndingInASeparator()
        {
            // Both cases expect a relative part with no leading separator; /tmp/upper/x shares the
            // text /tmp/up but lies outside /tmp/up/, so it is refused.
            Assert.Equal(Path.Combine("a", "b.txt"), FileUtil.AsRelativePath("/tmp/up/", "/tmp/up/a/b.txt"));
            Assert.Equal(Path.Combine("tmp", "x"), FileUtil.AsRelativePath("/", "/tmp/x"));
            Assert.Throws<System.ArgumentException>(() => FileUtil.AsRelativePath("/tmp/up/", "/tmp/upper/x"));
        }
    }
}
