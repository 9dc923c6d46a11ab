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
        /// Runs the arguments through the command interpreter, blocks until exit and disposes the
        /// process before returning.
        /// </summary>
        public static CommandResult RunCommand(string[] args)
        {
            LOG.Dump("args before escape", args);

            using (AsyncProcess cmd = PrepareProcess(args)) {
                cmd.Start();
                CommandResult result = cmd.WaitForExit();
                return result;
            }
        }

        public static AsyncProcess PrepareProcess(string[] args)
        {
            // An empty command line is rejected before any process is created.
            if (args == null || args.Length == 0) {
                throw new ArgumentException();
            }

            // ComSpec names the Windows command interpreter; /C makes it exit after running the
            // line.
            string cmd = System.Environment.GetEnvironmentVariable("ComSpec");
            // The whole escaped line sits inside one outer pair of quotes, e.g. ["dir", "a b"]
            // gives /C "dir "a b"".
            string arguments = "/C \"" + EscapeJoin(args, " ") + "\"";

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

        // for windows only
        public static string Escape(string value)
        {
            // Only values containing a space, & or ^ are quoted; all others pass through
            // unchanged.
            if (!Regex.Match(value, "[ &^]").Success) {
                return value;
            }
            return "\"" + value.Replace("\"", @"\""") + "\"";
        }
    }
}
