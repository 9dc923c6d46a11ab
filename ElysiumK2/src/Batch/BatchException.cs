/*
 * Exception that carries a settable resultCode next to the usual message and inner-exception
 * constructors. The batch IO and upload code sets resultCode in an object initializer when it
 * throws.
 */
using System;
using System.Runtime.Serialization;

namespace Elysium.K2.Batch
{
    public class BatchException : Exception
    {
        public string resultCode
        {
            set;
            get;
        }

        public BatchException() : base()
        {
        }

        public BatchException(string message) : base(message)
        {
        }

        public BatchException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Wraps a cause with an empty message, so the text a reader sees comes from the inner
        /// exception.
        /// </summary>
        public BatchException(Exception inner) : base("", inner)
        {
        }

        protected BatchException(SerializationInfo info, StreamingContext context) : base()
        {
        }
    }
}
