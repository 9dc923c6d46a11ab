/*
 * Adapts a TextWriter to an NLog logger, sending each string passed to WriteLine(string) as one
 * Debug event.
 */
using System;
using System.Text;

using NLog;
using System.IO;

namespace Elysium.K2.AutoRegister
{
    public class NLogDebugWriter : TextWriter
    {
        private readonly Logger _logger;

        public override System.Text.Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public NLogDebugWriter(Logger logger)
        {
            this._logger = logger;
        }

        public override void Write(string value)
        {
            // Write(string) throws InvalidOperationException, so callers must hand over whole
            // lines through WriteLine(string).
            throw new InvalidOperationException();
        }

        public override void WriteLine(string value)
        {
            _logger.Debug(value);
        }

        /// <summary>
        /// The writer does not own the logger, so flushing, closing and disposing it do nothing.
        /// </summary>
        public override void Flush()
        {
        }

        public override void Close()
        {
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
