/*
 * An exception for command failures that carries a CommandExceptionState alongside the usual
 * message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Elysium.K2.Util
{
    public class CommandException : Exception
    {
        /// <summary>
        /// No constructor sets State; callers assign it after construction.
        /// </summary>
        public CommandExceptionState State { get; set; }

        public CommandException() { }
        public CommandException(string message) : base(message) { }
        public CommandException(string message, Exception inner) : base(message, inner) { }
        public CommandException(Exception inner) : base("", inner) { }
        protected CommandException(
            SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
