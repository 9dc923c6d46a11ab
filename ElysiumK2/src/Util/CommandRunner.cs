using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Elysium.K2.Util
{
	public class CommandRunner
	{
        private static readonly Logger LOG = Logger.CreateLogger(typeof(CommandRunner));

        /// <summary>
        /// Starts the program args[0] with the other arguments, blocks until exit and disposes the
        /// process before returning.
        /// </summary>
        public static CommandResult RunCommand(string[] args)
        {
            LOG.Dump("args before escape", args);

            using (AsyncProcess cmd = PrepareProcess(args)) {
                cmd.Start();
                return cmd.WaitForExit();
            }
        }

        public static AsyncProcess PrepareProcess(string[] args)
        {
            // An empty command line is rejected before any process is created.
            if (args == null || args.Length == 0) {
                throw new ArgumentException();
            }

            // The first argument is the program, started directly with the others as its argument
            // list, so no command interpreter reads them, e.g. ["a.exe", "a b"] gives a.exe "a b".
            string cmd = args[0];
            string arguments = EscapeJoin(args.Skip(1).ToArray(), " ");

            ProcessStartInfo start = new ProcessStartInfo() {
                FileName = cmd,
                RedirectStandardInput = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = arguments
            };

            Process proc = new Process() { StartInfo = start };
            return new AsyncProcess(proc);
        }

        static string EscapeJoin(string[] values, string separator = " ")
        {
            return string.Join(separator, values.Select((v) => Escape(v)));
        }

        // One argument of a program's command line: an empty value or one with a blank, a quote
        // or a backslash is quoted, its quotes and the backslashes before a quote or the closing
        // quote escaped with a backslash; all others pass through unchanged.
        public static string Escape(string value)
        {
            if (value.Length > 0 && !Regex.Match(value, @"[\s""'\\]").Success) {
                return value;
            }
            return "\"" + Regex.Replace(value, @"(\\*)(?=""|$)", "$1$1").Replace("\"", @"\""") + "\"";
        }
    }
}
