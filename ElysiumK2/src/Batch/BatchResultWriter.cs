/*
 * Writes batch result lines either to the console or to a file, one line per array element. When
 * the logger is enabled, each line is also echoed to the log after it is written. The file writer
 * opens its file lazily on the first Write, overwriting any existing content. It keeps the file
 * open until Dispose flushes and closes it, so a writer disposed before any Write never touches
 * the disk.
 */
using Elysium.K2.Util;
using System.Text;
using System.IO;
using System;

namespace Elysium.K2.Batch
{
    public interface IBatchResultWriter : IDisposable
    {
        void Write(string[] lines);
    }

    internal class BatchResultWriterConsoleImpl : IBatchResultWriter
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(BatchResultWriterConsoleImpl));

        void IBatchResultWriter.Write(string[] lines)
        {
            foreach (var line in lines)
            {
                Console.WriteLine(line);
            }
            if (LOG.Enabled)
            {
                foreach (var line in lines)
                {
                    LOG.Log("output to CRT: {0}", line);
                }
            }
        }

        void IDisposable.Dispose()
        {
        }
    }

    internal class BatchResultWriterFileImpl : IBatchResultWriter
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(BatchResultWriterFileImpl));

        private static readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Line ends are always CRLF, whatever the platform's Environment.NewLine is.
        /// </summary>
        private static readonly string NEW_LINE = "\r\n";

        /// <summary>
        /// The path is read only when Writer first opens the stream, so setting it after the first
        /// Write has no effect.
        /// </summary>
        public string Path { set { path = value; } }

        private string path;
        private StreamWriter writer;

        /// <summary>
        /// Creates the StreamWriter on first access with append false, which truncates an existing
        /// file. Encoding.UTF8 makes it write a byte-order mark.
        /// </summary>
        private StreamWriter Writer
        {
            get
            {
                if (writer == null)
                {
                    writer = new StreamWriter(path, false, encoding);
                }
                return writer;
            }
        }

        public BatchResultWriterFileImpl(string path)
        {
            Path = path;
        }

        void IBatchResultWriter.Write(string[] lines)
        {
            foreach (var line in lines)
            {
                Writer.Write(line);
                Writer.Write(NEW_LINE);
            }
            if (LOG.Enabled)
            {
                foreach (var line in lines)
                {
                    LOG.Log("output to FILE: {0}", line);
                }
            }
        }

        /// <summary>
        /// The nested finally blocks make Close and Dispose still run if Flush throws.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (writer != null)
            {
                try
                {
                    writer.Flush();
                }
                finally
                {
                    try
                    {
                        writer.Close();
                    }
                    finally
                    {
                        writer.Dispose();
                    }
                }
            }
        }
    }
}
