using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elysium.K2.Util
{
    /// <summary>
    /// Line logger shared by the batches and the service. Lines go to Output, a process-wide
    /// TextWriter (a log file in the batches, NLog in the service); with no Output nothing is
    /// written and Enabled is false.
    /// </summary>
    public class Logger : IDisposable
    {
        private static readonly object MUTEX = new object();

        public static TextWriter Output { get; set; }

        [ThreadStatic]
        private static Dictionary<string, object> context;

        private readonly string name;

        private Logger(Type type)
        {
            name = type.FullName;
        }

        public static Logger CreateLogger(Type type)
        {
            return new Logger(type);
        }

        public bool Enabled => Output != null;

        /// <summary>
        /// Exceptions among the arguments are written after the line.
        /// </summary>
        public void Log(string format, params object[] args)
        {
            Log(format, args, args?.OfType<Exception>().FirstOrDefault());
        }

        public void Log(string format, object[] args, Exception e)
        {
            if (!Enabled) return;
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            string ctx = context == null ? "" : string.Concat(context.Select(kv => string.Format("[{0}:{1}]", kv.Key, kv.Value)));
            lock (MUTEX)
            {
                Output.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}{4}", DateTime.Now, name, ctx, text,
                    e == null ? "" : Environment.NewLine + e));
                Output.Flush();
            }
        }

        public void Dump(string label, object[] values)
        {
            Log("{0}: [{1}]", label, values == null ? "" : string.Join(", ", values));
        }

        public void Push(string key, object value)
        {
            if (context == null) context = new Dictionary<string, object>();
            context[key] = value;
        }

        public void Pop(string key)
        {
            context?.Remove(key);
        }

        public void Dispose()
        {
            lock (MUTEX)
            {
                Output?.Flush();
            }
        }
    }
}
